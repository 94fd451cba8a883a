using DorreRel;
using TeltaBex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    public static partial class Scenes
    {
        // The Werewolf party game: rooms by code, roles, the timed night and day, the votes and game over.
        static void WerewolfScene()
        {
            Add("EventSystem", typeof(EventSystem));
            Add("DorreRel", typeof(EventActionManager), typeof(UIWarningController));
            Add("Werewolf", typeof(UIWerewolfController), typeof(UICharacterInfoController), typeof(WerewolfNetworkController), typeof(UIWerewolfVotingController));
            Add("WerewolfAudioController", typeof(WerewolfAudioController));
            // The web socket's open handler asks the tabletop's game controller whether a game is on.
            Add("UIDndGameController", typeof(UIDndGameController));
            Hide<UIWerewolfController>("selfGameCanvas", "cameraGameCanvas", "enterRoomScreen", "hostScreen", "playerScreen", "bodyguardUI", "seerUI", "werewolfUI", "villagerUI",
                "votingPlayersScroll", "youAreDeadText", "deadAnimationByWereWolf", "deadAnimationByVote", "werewolfMask", "villagerMask", "gameOverText", "playAgainButton",
                "rolesWindow", "characterInfoWindow");
            Hide<UIWerewolfVotingController>("votePanel");
        }
    }
}
