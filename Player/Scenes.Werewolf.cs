/*
 * Builds the Werewolf scene's objects, one of them carrying the game, character-info, network and
 * voting controllers, then gives named fields of two controllers inactive child objects so that
 * their screens and windows start closed.
 */
using DorreRel;
using TeltaBex;

namespace Player
{
    public static partial class Scenes
    {
        // The Werewolf party game: rooms by code, roles, the timed night and day, the votes and game over.
        static void WerewolfScene()
        {
            Add("DorreRel", typeof(EventActionManager));
            Add("Werewolf", typeof(UIWerewolfController), typeof(UICharacterInfoController), typeof(WerewolfNetworkController), typeof(UIWerewolfVotingController));
            Add("WerewolfAudioController", typeof(WerewolfAudioController));
            // Hide finds its owner with FindObjectOfType, so it must follow the Add lines above,
            // and each name must be a field of that type.
            Hide<UIWerewolfController>("selfGameCanvas", "cameraGameCanvas", "enterRoomScreen", "hostScreen", "playerScreen", "bodyguardUI", "seerUI", "werewolfUI", "villagerUI",
                "votingPlayersScroll", "youAreDeadText", "deadAnimationByWereWolf", "deadAnimationByVote", "werewolfMask", "villagerMask", "gameOverText", "playAgainButton",
                "rolesWindow", "characterInfoWindow");
            Hide<UIWerewolfVotingController>("votePanel");
        }
    }
}
