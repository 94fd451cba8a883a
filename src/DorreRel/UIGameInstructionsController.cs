/*
 * Manages the game-instruction overlays: full per-game panels picked by the game enum,
 * loading-screen panels picked by the game title string, a waiting-for-players label, and one-time
 * lobby tooltips. loadGameInstructions and enableLoadingGameInstruction each hide their whole set
 * first and then enable at most one panel, so after either call at most one panel of that set is
 * on. enableInstructionsButton leaves one of the instructions and profile buttons active after
 * each call. Tooltips are shown once per device, tracked in PlayerPrefs.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using TMPro;

namespace DorreRel {
    public class UIGameInstructionsController : MonoBehaviour {

        /// <summary>
        /// Selects a full instruction panel in loadGameInstructions; ReactionTime has a full panel
        /// but no loading panel.
        /// </summary>
        public enum game
        {
            BadJokes,
            Gibberish,
            NosePaint,
            LaughChallenge,
            ReactionTime,
            WhatAmI,
            WhisperChallenge,
        }

        public GameObject instructionsButton;
        public GameObject profileButton;

        public GameObject gameInstructionsGroup;

        [Header("Games")]
        public GameObject badJokesInstructions;
        public GameObject gibberishInstructions;
        public GameObject laughChallengeInstructions;
        public GameObject nosePaintInstructions;
        public GameObject reactionTimeInstructions;
        public GameObject whatAmIInstructions;
        public GameObject whisperChallengeInstructions;

        [Header("Loading Instructions")]
        public GameObject gameLoadingInstructionsGroup;
        public Transform gameTitleText;
        public GameObject waitingForOtherPlayersText;

        public GameObject badJokesLoadingInstructions;
        public GameObject gibberishLoadingInstructions;
        public GameObject laughChallengeLoadingInstructions;
        public GameObject nosePaintLoadingInstructions;
        public GameObject whatAmILoadingInstructions;
        public GameObject whisperChallengeLoadingInstructions;
                
        public GameObject lobbyToolTips;
        public GameObject lutsToolTips;

        /// <summary>
        /// Assigned in Start, not Awake, so it may not refer to this object until its Start has
        /// run.
        /// </summary>
        public static UIGameInstructionsController instance;
        // Start is called before the first frame update
        void Start() {
            instance = this;
        }

        /// <summary>
        /// Does nothing for unauthenticated users. GetInt returns 0 for a missing key, so the first
        /// authenticated call on a device shows both tooltips and stores 1; later calls show
        /// nothing, and hideLobbyToolTips does not reset the key.
        /// </summary>
        public void showLobbyToolTips()
        {
            if (DorreRelAuth.instance.isAuthenticated == false)
            {
                return;
            }
            

            if (PlayerPrefs.GetInt("ShowLobbyToolTips") == 0)
            {
                lobbyToolTips.SetActive(true);
                lutsToolTips.SetActive(true);
                PlayerPrefs.SetInt("ShowLobbyToolTips", 1);
            }
        }

        public void hideLobbyToolTips()
        {
            lobbyToolTips.SetActive(false);
            lutsToolTips.SetActive(false);
        }

        /// <summary>
        /// Showing and hiding the group are paired with setFastUI(true) and setFastUI(false)
        /// respectively.
        /// </summary>
        public void showInstructions(bool isShow)
        {
            if (isShow)
            {
                showingInstructions();
            }
            else
            {
                gameInstructionsGroup.SetActive(false);
                UIUtils.setFastUI(false);
            }
        }

        private void showingInstructions()
        {
            gameInstructionsGroup.SetActive(true);
            UIUtils.setFastUI(true);
        }

        /// <summary>
        /// true swaps the profile button for the instructions button, and false does the reverse.
        /// </summary>
        public void enableInstructionsButton(bool isEnable)
        {
            Debug.Log("enableInstructionsButton isEnable: " + isEnable + " isEduAccount: " + Globals.isShowRooms);
            if (isEnable)
            {
                profileButton.SetActive(false);
                instructionsButton.SetActive(true);
            }
            else
            {
                instructionsButton.SetActive(false);
                profileButton.SetActive(true);
            }
        }

        private void turnOffGameInstructions()
        {
            badJokesInstructions.SetActive(false);
            gibberishInstructions.SetActive(false);
            laughChallengeInstructions.SetActive(false);
            nosePaintInstructions.SetActive(false);
            reactionTimeInstructions.SetActive(false);
            whatAmIInstructions.SetActive(false);
            whisperChallengeInstructions.SetActive(false);
        }

        /// <summary>
        /// Titles are matched exactly and case-sensitively; two titles map to the gibberish panel
        /// and two to the whisper panel. An unmatched title still gets its title text but leaves
        /// every loading panel hidden.
        /// </summary>
        public void enableLoadingGameInstruction(string gameTitle)
        {
            hideAllGameLoadingInstructions();
            updateLoadingGameTitleText(gameTitle);
           
            if (gameTitle == "Bad Jokes")
            {
                badJokesLoadingInstructions.SetActive(true);
            }
            else if (gameTitle == "Gibberish" || gameTitle == "NSFW Gibberish")
            {
                gibberishLoadingInstructions.SetActive(true);
            }
            else if (gameTitle == "Laugh Challenge")
            {
                laughChallengeLoadingInstructions.SetActive(true);
            }
            else if (gameTitle == "Nose Paint")
            {
                nosePaintLoadingInstructions.SetActive(true);
            }
            else if (gameTitle == "What Am I?")
            {
                whatAmILoadingInstructions.SetActive(true);
            }
            else if (gameTitle == "Whisper Challenge" || gameTitle == "Whisper Challenge Korea" )
            {
                whisperChallengeLoadingInstructions.SetActive(true);
            }
        }

        public void showWaitingForOtherPlayers(bool isEnable)
        {
            if (isEnable)
            {
                waitingForOtherPlayersText.SetActive(true);
            }
            else
            {
                waitingForOtherPlayersText.SetActive(false);
            }
        }

        /// <summary>
        /// Walks the group's children rather than the named fields, so every child of
        /// gameLoadingInstructionsGroup is hidden, whatever it is.
        /// </summary>
        private void hideAllGameLoadingInstructions()
        {
            foreach (Transform child in gameLoadingInstructionsGroup.transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        private void updateLoadingGameTitleText(string gameTitle)
        {
            // Hiding the waiting label here means each new title starts without it until
            // showWaitingForOtherPlayers(true) is called.
            showWaitingForOtherPlayers(false);

            gameTitleText.GetComponent<TextMeshProUGUI>().text = gameTitle;
            // gameTitleText needs at least two children, each carrying a TextMeshProUGUI, since
            // the same title is written to the object itself and to children 0 and 1.
            gameTitleText.GetChild(0).GetComponent<TextMeshProUGUI>().text = gameTitle;
            gameTitleText.GetChild(1).GetComponent<TextMeshProUGUI>().text = gameTitle;
            Debug.Log("[GamesController] updateLoadingGameTitleText state" );
        }

        public void loadGameInstructions(game state)
        {
            // All seven panels are hidden first; a value not listed in the switch leaves them all
            // hidden.
            turnOffGameInstructions();
            switch (state)
            {
                case game.BadJokes:
                    badJokesInstructions.SetActive(true);
                    break;
                case game.Gibberish:
                    gibberishInstructions.SetActive(true);
                    break;
                case game.LaughChallenge:
                    laughChallengeInstructions.SetActive(true);
                    break;
                case game.NosePaint:
                    nosePaintInstructions.SetActive(true);
                    break;
                case game.ReactionTime:
                    reactionTimeInstructions.SetActive(true);
                    break;
                case game.WhatAmI:
                    whatAmIInstructions.SetActive(true);
                    break;
                case game.WhisperChallenge:
                    whisperChallengeInstructions.SetActive(true);
                    break;
                default:
                    break;
            }
        }
    }
}
