/*
 * Drives the client side of a werewolf party game: the menus for hosting or joining a room, the
 * host's role-count picker, random role dealing, the night, discussion and vote cycle, deaths, and
 * the win check. The host deals roles by spreading shuffled user ids over the chosen role counts.
 * It then hands flat id/role and id/name arrays to WerewolfNetworkController, and results come
 * back in through the public methods. Phases run as MEC coroutines that tick once a second. When a
 * phase ends, each living client reports it, and onTimerEndForAllPlayers picks the next phase from
 * the flag of the one that ran. playersAlive and the per-role alive counters are updated on each
 * client, so every client runs the win check locally.
 */
using System;
using System.Collections.Generic;
using MEC;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    /// <summary>
    /// Expects UICharacterInfoController and WerewolfNetworkController on the same GameObject,
    /// since Start fetches both with GetComponent; other scripts reach this one through the static
    /// instance.
    /// </summary>
    public class UIWerewolfController : MonoBehaviour
    {
        public static UIWerewolfController instance;
        /// <summary>
        /// Phase lengths in seconds: the opening discussion, later discussions, the vote and the
        /// night.
        /// </summary>
        private const int FIRST_DAY_TIME = 20;
        private const int DAY_TIME = 60;
        private const int VOTE_TIMER = 60;
        private const int NIGHT_TIME = 15;
        /// <summary>
        /// Set by the host/join choice; only the host gets the start button and, after a game over,
        /// the play-again button.
        /// </summary>
        public bool isHost;
        [Header("UI States")] public GameObject mainMenuCanvas;
        public GameObject selfGameCanvas;
        public GameObject cameraGameCanvas;
        [Header("Main Menu")] public GameObject mainMenu;
        public GameObject enterRoomScreen;
        public GameObject hostScreen;
        public GameObject playerScreen;
        public TextMeshProUGUI hostRoomCodeTitle;
        public TextMeshProUGUI playerRoomCodeTitle;
        public TMP_InputField roomCodeInputField;
        public TMP_InputField nameInputField;
        public GameObject startGameButton;
        [Header("Character UI")] public TextMeshProUGUI bodyguardNumText;
        public TextMeshProUGUI seerNumText;
        public TextMeshProUGUI villagersNumText;
        public TextMeshProUGUI werewolfNumText;
        [Header("Game Elements")] public TextMeshProUGUI timerText;
        /// <summary>
        /// True once this client's player has died; a dead player gets no night panel and no vote
        /// list, and sends no timer end or night action.
        /// </summary>
        public bool isDead;
        public TextMeshProUGUI characterRoleText;
        public Animator nightTime;
        [Header("Bodyguard")] public GameObject bodyguardUI;
        public Transform bodyguardPlayerContainer;
        public Animator bodyguardSaveAnimation;
        [Header("Seer")] public GameObject seerUI;
        public Transform seerCheckPlayerContainer;
        public GameObject checkPlayerTitle;
        public GameObject seerCheckPlayerScrollView;
        public TextMeshProUGUI playerRoleRevealText;
        [Header("Werewolf")] public GameObject werewolfUI;
        public Transform werewolfTargetPlayerContainer;
        [Header("Villager")] public GameObject villagerUI;
        public GameObject playerTargetPrefab;
        /// <summary>
        /// Target picked by this client's werewolf; an empty string means no kill, which
        /// _werewolfKillingPlayer ignores.
        /// </summary>
        public string werewolfUserIdToKill;
        public string votedPlayerUserIdToKill;
        public GameObject votingPlayersScroll;
        public Transform votingPlayerContainer;
        public GameObject playerVotePrefab;
        public GameObject youAreDeadText;
        public GameObject deadAnimationByWereWolf;
        public GameObject deadAnimationByVote;
        public GameObject werewolfMask;
        public GameObject villagerMask;
        public TextMeshProUGUI gameOverText;
        public GameObject playAgainButton;
        public GameObject rolesWindow;
        public GameObject characterInfoWindow;
        public TextMeshProUGUI numOfBodyguard;
        public TextMeshProUGUI numOfSeer;
        public TextMeshProUGUI numOfVillager;
        public TextMeshProUGUI numOfWerewolf;
        /// <summary>
        /// Maps user id to display name for living players; setPlayersAlive fills it and each death
        /// removes one, and it drives the target lists, the vote list and the vote majority.
        /// </summary>
        public Dictionary<string, string> playersAlive = new Dictionary<string, string>();
        private UICharacterInfoController _uiCharacterInfoController;
        private WerewolfNetworkController _werewolfNetworkController;
        /// <summary>
        /// Role counts chosen in the host's setup menu; randomizePlayerRoles deals from copies of
        /// them.
        /// </summary>
        private int _bodyguardNumMenu = 0;
        private int _villagersNumMenu = 0;
        private int _werewolfNumMenu = 0;
        private int _seerNumMenu = 0;
        /// <summary>
        /// Living players per role across the whole table, added to by
        /// calculateNumOfWereWolvesAndVillagers and lowered in checkGameOver.
        /// </summary>
        private int _bodyguardsAlive = 0;
        private int _seersAlive = 0;
        private int _villagersAlive = 0;
        private int _werewolvesAlive = 0;
        /// <summary>
        /// This client's own role; showCharacterRole sets at most one of the four.
        /// </summary>
        private bool _isBodyguard = false;
        private bool _isSeer = false;
        private bool _isWerewolf = false;
        private bool _isVillager = false;
        // Timer
        private bool _isTimer;
        /// <summary>
        /// True once the opening discussion has run out; while false, a countdown that reaches zero
        /// goes straight to night without a network round.
        /// </summary>
        private bool _isFirstDay;
        /// <summary>
        /// Mark which phase's countdown is running so onTimerEndForAllPlayers can choose the next
        /// one; setTimerStates clears them and the new countdown sets one a frame later.
        /// </summary>
        private bool _isDiscussion;
        private bool _isNight;
        private bool _isVote;

        /// <summary>
        /// Registers the singleton, caches the two sibling components and opens on the main menu.
        /// </summary>
        void Start()
        {
            instance = this;
            _uiCharacterInfoController = GetComponent<UICharacterInfoController>();
            _werewolfNetworkController = GetComponent<WerewolfNetworkController>();
            setUIState(UIState.mainMenu);
        }

        /// <summary>
        /// Remembers whether this player hosts, then moves from the main menu to the room entry
        /// screen.
        /// </summary>
        public void onTapHostOrJoinButton(bool isHost)
        {
            if (isHost)
            {
                this.isHost = true;
            }
            else
            {
                this.isHost = false;
            }

            mainMenu.SetActive(false);
            enterRoomScreen.SetActive(true);
        }

        /// <summary>
        /// Both fields must be non-empty or the tap does nothing; the room code and name are copied
        /// to the network controller before initUser runs.
        /// </summary>
        public void onTapEnterRoom()
        {
            if (roomCodeInputField.text.Length == 0 || nameInputField.text.Length == 0)
            {
                return;
            }

            _werewolfNetworkController.roomCode = roomCodeInputField.text;
            _werewolfNetworkController.playerName = nameInputField.text;
            if (isHost)
            {
                setUIState(UIState.host);
            }
            else
            {
                setUIState(UIState.player);
            }

            _werewolfNetworkController.initUser();
        }

        public void onTapBackEnterRoomScreen()
        {
            setUIState(UIState.mainMenu);
        }

        public void onTapBackHostPlayerScreen()
        {
            setUIState(UIState.enterRoom);
        }

        /// <summary>
        /// Resets the host's role picker: numOfPlayers becomes the number of known players, all
        /// unassigned, and all four role counts drop to zero.
        /// </summary>
        public void resetPlayerRoles()
        {
            numOfPlayers = _werewolfNetworkController.userIdAndName.Count;
            _villagersNumMenu = 0;
            _werewolfNumMenu = 0;
            _seerNumMenu = 0;
            _bodyguardNumMenu = 0;
            villagersNumText.text = "0";
            werewolfNumText.text = "0";
            seerNumText.text = "0";
            bodyguardNumText.text = "0";
        }

        /// <summary>
        /// Moves one player between the unassigned pool and villagers: adding needs an unassigned
        /// player, removing needs an existing villager. With 4 players, two adds give 2 villagers
        /// and leave numOfPlayers at 2; a remove with 0 villagers changes nothing.
        /// </summary>
        public void onTapAddVillagers(bool isAdd)
        {
            if (isAdd && numOfPlayers > 0)
            {
                numOfPlayers -= 1;
                _villagersNumMenu += 1;
            }
            else if (!isAdd && _villagersNumMenu > 0)
            {
                numOfPlayers += 1;
                _villagersNumMenu -= 1;
            }

            villagersNumText.text = _villagersNumMenu.ToString();
        }

        /// <summary>
        /// Same pool rule as the villager button, applied to werewolves.
        /// </summary>
        public void onTapAddWerewolf(bool isAdd)
        {
            if (isAdd && numOfPlayers > 0)
            {
                numOfPlayers -= 1;
                _werewolfNumMenu += 1;
            }
            else if (!isAdd && _werewolfNumMenu > 0)
            {
                numOfPlayers += 1;
                _werewolfNumMenu -= 1;
            }

            werewolfNumText.text = _werewolfNumMenu.ToString();
        }

        /// <summary>
        /// Same pool rule as the villager button, applied to seers.
        /// </summary>
        public void onTapAddSeer(bool isAdd)
        {
            if (isAdd && numOfPlayers > 0)
            {
                numOfPlayers -= 1;
                _seerNumMenu += 1;
            }
            else if (!isAdd && _seerNumMenu > 0)
            {
                numOfPlayers += 1;
                _seerNumMenu -= 1;
            }

            seerNumText.text = _seerNumMenu.ToString();
        }

        /// <summary>
        /// Same pool rule as the villager button, applied to bodyguards.
        /// </summary>
        public void onTapAddBodyguard(bool isAdd)
        {
            if (isAdd && numOfPlayers > 0)
            {
                numOfPlayers -= 1;
                _bodyguardNumMenu += 1;
            }
            else if (!isAdd && _bodyguardNumMenu > 0)
            {
                numOfPlayers += 1;
                _bodyguardNumMenu -= 1;
            }

            bodyguardNumText.text = _bodyguardNumMenu.ToString();
        }

        /// <summary>
        /// Proceeds only when numOfPlayers is 0, that is, when every player counted at the last
        /// reset holds a role; the button is hidden so roles are dealt once.
        /// </summary>
        public void onTapStartGame()
        {
            if (numOfPlayers != 0)
            {
                return;
            }

            startGameButton.SetActive(false);
            randomizePlayerRoles();
        }

        /// <summary>
        /// Deals roles on the host. Names go out as a flat id, name, id, name array in dictionary
        /// order, and roles as id, role pairs. After the ids are shuffled, roles are handed out in
        /// a fixed order: werewolves, villagers, seers, then bodyguards. With counts 1 werewolf, 2
        /// villagers, 1 seer, 1 bodyguard and five shuffled ids, the first id is the werewolf, the
        /// next two are villagers, the fourth is the seer and the last is the bodyguard.
        /// </summary>
        private void randomizePlayerRoles()
        {
            var userIds = new string[_werewolfNetworkController.userIdAndName.Count];
            var userIdsAndName = new List<string>();
            var userIdsAndRole = new List<string>();
            int numOfBodyguards = _bodyguardNumMenu;
            int numOfSeers = _seerNumMenu;
            int numOfWerewolves = _werewolfNumMenu;
            int numOfVillagers = _villagersNumMenu;

            var index = 0;
            foreach (KeyValuePair<string, string> item in _werewolfNetworkController.userIdAndName)
            {
                userIdsAndName.Add(item.Key);
                userIdsAndName.Add(item.Value);
                userIds[index] = item.Key;
                index++;
            }

            // The shuffle is the only source of randomness; the role order in the loop below is
            // fixed.
            userIds = shuffleStringArray(userIds);
            foreach (string id in userIds)
            {
                userIdsAndRole.Add(id);
                if (numOfWerewolves > 0)
                {
                    userIdsAndRole.Add("werewolf");
                    numOfWerewolves -= 1;
                    Debug.Log("[UIWerewolfController] randomizePlayerRoles userId: " + id + " werewolf");
                }
                else if (numOfVillagers > 0)
                {
                    userIdsAndRole.Add("villager");
                    numOfVillagers -= 1;
                    Debug.Log("[UIWerewolfController] randomizePlayerRoles userId: " + id + " villager");
                }
                else if (numOfSeers > 0)
                {
                    userIdsAndRole.Add("seer");
                    numOfSeers -= 1;
                    Debug.Log("[UIWerewolfController] randomizePlayerRoles userId: " + id + " seer");
                }
                else if (numOfBodyguards > 0)
                {
                    userIdsAndRole.Add("bodyguard");
                    numOfBodyguards -= 1;
                    Debug.Log("[UIWerewolfController] randomizePlayerRoles userId: " + id + " bodyguard");
                }
            }

            _werewolfNetworkController.sendEventStartGame(userIdsAndRole.ToArray(), userIdsAndName.ToArray());
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: slot t swaps with a random slot from t to the last one,
        /// because the int overload of Random.Range excludes its upper bound. The same array is
        /// returned, not a copy.
        /// </summary>
        private string[] shuffleStringArray(string[] texts)
        {
            for (var t = 0; t < texts.Length; t++)
            {
                var tmp = texts[t];
                var r = UnityEngine.Random.Range(t, texts.Length);
                texts[t] = texts[r];
                texts[r] = tmp;
            }

            return texts;
        }

        /// <summary>
        /// Counts each role string in the flat id, role array and adds it to the alive counters.
        /// The counters are not zeroed here; onTapPlayAgain does that between games. The roles
        /// window labels are then refreshed.
        /// </summary>
        public void calculateNumOfWereWolvesAndVillagers(string[] userIdsAndRoles)
        {
            for (int i = 0; i < userIdsAndRoles.Length; i++)
            {
                if (userIdsAndRoles[i] == "werewolf")
                {
                    _werewolvesAlive++;
                } 
                else if (userIdsAndRoles[i] == "villager")
                {
                    _villagersAlive++;
                }
                else if (userIdsAndRoles[i] == "bodyguard")
                {
                    _bodyguardsAlive++;
                } 
                else if (userIdsAndRoles[i] == "seer")
                {
                    _seersAlive++;
                }
            }

            updateRoleNumbers();
        }

        public void showRolesWindow(bool isEnable)
        {
            rolesWindow.SetActive(isEnable);
        }

        public void showCharacterInfoWindow(bool isEnable)
        {
            characterInfoWindow.SetActive(isEnable);
        }

        /// <summary>
        /// Each label shows an x and the count, for example x2 for two living villagers.
        /// </summary>
        private void updateRoleNumbers()
        {
            numOfBodyguard.text = "x" + _bodyguardsAlive.ToString();
            numOfSeer.text = "x" + _seersAlive.ToString();
            numOfVillager.text = "x" + _villagersAlive.ToString();
            numOfWerewolf.text = "x" + _werewolvesAlive.ToString();
        }

        /// <summary>
        /// Sets the flag for this client's role; an unknown string sets none, so that client later
        /// gets no night panel and no mask. The label shows the role uppercased in bold.
        /// </summary>
        public void showCharacterRole(string character)
        {
            if (character == "werewolf")
            {
                _isWerewolf = true;
            }
            else if (character == "villager")
            {
                _isVillager = true;
            }
            else if (character == "seer")
            {
                _isSeer = true;
            }
            else if (character == "bodyguard")
            {
                _isBodyguard = true;
            }

            _uiCharacterInfoController.updateCharacterInfo(character);
            characterRoleText.text = "You are: <b>" + character.ToUpper() + "</b>";
        }

        /// <summary>
        /// Players still without a role in the host's setup menu; starting needs it at 0, and
        /// resetPlayerRoles sets it to the player count.
        /// </summary>
        public int numOfPlayers = 1;

        /// <summary>
        /// Reads the flat id, name array two entries at a time, so it needs an even length. A
        /// repeated id keeps its last name, and entries already present stay.
        /// </summary>
        public void setPlayersAlive(string[] playersAliveArray)
        {
            for (int i = 0; i < playersAliveArray.Length; i += 2)
            {
                playersAlive[playersAliveArray[i]] = playersAliveArray[i + 1];
            }
        }

        /// <summary>
        /// Hides the seer's pick list and shows the chosen player's role in uppercase, looked up in
        /// userIdAndRole.
        /// </summary>
        public void checkPlayerRole(string userId, string nameIn)
        {
            checkPlayerTitle.SetActive(false);
            seerCheckPlayerScrollView.SetActive(false);
            playerRoleRevealText.text = nameIn + " is " + _werewolfNetworkController.userIdAndRole[userId].ToUpper();
        }

        /// <summary>
        /// Runs on every client; after 2 seconds only the protected player's own client plays the
        /// save animation.
        /// </summary>
        public void bodyguardSavesPlayer(string userId)
        {
            Timing.RunCoroutine(_bodyguardProtectingPlayer(userId));
        }

        private IEnumerator<float> _bodyguardProtectingPlayer(string userId)
        {
            yield return Timing.WaitForSeconds(2f);
            if (Globals.user.userId == userId)
            {
                bodyguardSaveAnimation.Play("bodyguardSave", -1, 0f);
            }
        }

        /// <summary>
        /// Runs on every client and removes the victim after a 2 second delay, the same wait the
        /// bodyguard animation uses.
        /// </summary>
        public void werewolfKillPlayer(string userId)
        {
            Timing.RunCoroutine(_werewolfKillingPlayer(userId));
        }
        
        /// <summary>
        /// An empty or null id means no kill happened that night, so nobody is removed. Every
        /// client sends the kill on, so a player already dead is not killed again.
        /// </summary>
        private IEnumerator<float> _werewolfKillingPlayer(string userId)
        {
            yield return Timing.WaitForSeconds(2f);
            if (userId != "" && userId != null && playersAlive.ContainsKey(userId))
            {
                playersAlive.Remove(userId);
                enableDeadAnimationByWereWolf(userId);
            }
        }

        /// <summary>
        /// Runs for the victim on every client: only the victim's own client shows the death
        /// screen, the text and the mask, but every client lowers its counters through
        /// checkGameOver.
        /// </summary>
        private void enableDeadAnimationByWereWolf(string userId)
        {
            if (Globals.user.userId == userId)
            {
                deadAnimationByWereWolf.SetActive(true);
                youAreDeadText.SetActive(true);
                isDead = true;
                showCharacterMask();
            }
            if (checkGameOver(userId))
            {
                showGameOver();
            }
        }

        /// <summary>
        /// Removes the voted player at once, with no delay as in the night kill.
        /// </summary>
        public void killPlayerByVote(string userId)
        {
            // Every client sends the result of the vote, so a player already dead is not killed again.
            if (userId == "" || userId == null || !playersAlive.ContainsKey(userId))
            {
                return;
            }
            playersAlive.Remove(userId);

            enableDeadAnimationByVote(userId);
        }
        
        /// <summary>
        /// Same steps as the night death, but plays the vote death animation.
        /// </summary>
        private void enableDeadAnimationByVote(string userId)
        {
            if (Globals.user.userId == userId)
            {
                deadAnimationByVote.SetActive(true);
                youAreDeadText.SetActive(true);
                isDead = true;
                showCharacterMask();
            }
            if (checkGameOver(userId))
            {
                showGameOver();
            }
        }

        /// <summary>
        /// Only werewolves and villagers have a mask; a dead seer or bodyguard shows none.
        /// </summary>
        private void showCharacterMask()
        {
            if (_isWerewolf)
            {
                werewolfMask.SetActive(true);
            } 
            else if (_isVillager)
            {
                villagerMask.SetActive(true);
            }
        }

        /// <summary>
        /// Decreases the dead player's role count and then tests both win rules. The id has to be
        /// in userIdAndRole or the indexer throws. Villagers, seers and bodyguards all count as the
        /// village against the werewolves.
        /// </summary>
        private bool checkGameOver(string userId)
        {
            var role = _werewolfNetworkController.userIdAndRole[userId];
            if (role == "villager")
            {
                _villagersAlive--;
            }
            else if (role == "werewolf")
            {
                _werewolvesAlive--;
            }
            else if (role == "seer")
            {
                _seersAlive--;
            }
            else if (role == "bodyguard")
            {
                _bodyguardsAlive--;
            }

            // Example: with 1 werewolf, 2 villagers and 1 seer, one villager's death leaves 2
            // village players against 1 werewolf and play goes on. A second village death leaves 1
            // against 1, and because a tie counts, the werewolves win.
            if (_werewolvesAlive <= 0)
            {
                return true;
            }
            else if (_villagersAlive + _seersAlive + _bodyguardsAlive <= _werewolvesAlive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests the counters that checkGameOver has already lowered. The case with no werewolves
        /// left is checked first, so if both rules hold, the villagers win.
        /// </summary>
        private void showGameOver()
        {
            setGameUIState(UIGameState.gameover);
            gameOverText.gameObject.SetActive(true);
            if (_werewolvesAlive <= 0)
            {
                gameOverText.text = "Villagers\nWin!";
            } 
            else if (_villagersAlive + _seersAlive + _bodyguardsAlive <= _werewolvesAlive)
            {
                gameOverText.text = "Werewolves\nWin!";
            }
        }

        /// <summary>
        /// Clears per-room state, the alive role counters, this player's role and the last game's
        /// screen, so a later room starts empty.
        /// </summary>
        public void onTapPlayAgain()
        {
            playersAlive.Clear();
            _werewolfNetworkController.userIdAndName.Clear();
            _werewolfNetworkController.playerVotes.Clear();
            _werewolfNetworkController.userIdAndRole.Clear();
            _werewolfNetworkController.clearPlayersGroup();
            _bodyguardsAlive = 0;
            _seersAlive = 0;
            _villagersAlive = 0;
            _werewolvesAlive = 0;
            _isBodyguard = false;
            _isSeer = false;
            _isWerewolf = false;
            _isVillager = false;
            isDead = false;
            _isFirstDay = false;
            gameOverText.gameObject.SetActive(false);
            playAgainButton.SetActive(false);
            deadAnimationByWereWolf.SetActive(false);
            deadAnimationByVote.SetActive(false);
            werewolfMask.SetActive(false);
            villagerMask.SetActive(false);
            selfGameCanvas.SetActive(false);
            cameraGameCanvas.SetActive(false);
            mainMenuCanvas.SetActive(true);
            setUIState(UIState.mainMenu);
        }

        /// <summary>
        /// Only dayTime and gameover change anything in setGameUIState; the two night values are
        /// accepted and do nothing.
        /// </summary>
        public enum UIGameState
        {
            werewolfNight,
            villagerNight,
            dayTime,
            gameover
        }
        
        /// <summary>
        /// Animator.Play with layer -1 and normalized time 0 restarts the named fade from its
        /// beginning. Fading in also starts the night music, a delayed howl and this client's role
        /// panel; fading out stops the music and plays the rooster.
        /// </summary>
        public void playNightTime(bool isShow)
        {
            if (isShow)
            {
                nightTime.Play("nightTime_fadeIn", -1, 0f);
                WerewolfAudioController.instance.enableNightMusic(true);
                WerewolfAudioController.instance.playHowlSFX();
                showCharacterNightUI();
            }
            else
            {
                nightTime.Play("nightTime_fadeOut", -1, 0f);
                WerewolfAudioController.instance.enableNightMusic(false);
                WerewolfAudioController.instance.playRoosterSFX();
            }
        }

        /// <summary>
        /// Shows this client's night panel: werewolf, seer and bodyguard get a list of living
        /// targets, and villagers get only their panel.
        /// </summary>
        private void showCharacterNightUI()
        {
            // Every client clears the bodyguard's choice every night, so a dead bodyguard protects
            // nobody and an empty choice is sent unless the living bodyguard picks again.
            _werewolfNetworkController.bodyguardUserIdToProtect = "";

            if (isDead)
            {
                return;
            }
            
            // The previous day's vote list is hidden for the night.
            votingPlayersScroll.SetActive(false);
            
            if (_isWerewolf)
            {
                werewolfUI.SetActive(true);
                generatePlayersPrefab();
            }
            else if (_isVillager)
            {
                villagerUI.SetActive(true);
            }
            else if (_isSeer)
            {
                seerUI.SetActive(true);
                checkPlayerTitle.SetActive(true);
                seerCheckPlayerScrollView.SetActive(true);
                // Clears the previous night's reveal.
                playerRoleRevealText.text = "";
                generatePlayersPrefab();
            }
            else if (_isBodyguard)
            {
                bodyguardUI.SetActive(true);
                generatePlayersPrefab();
            }
        }

        /// <summary>
        /// Sets every entry's name back to opaque white in the seer, werewolf and vote lists; each
        /// entry needs a child named playerText with a TextMeshProUGUI. The bodyguard list is not
        /// touched.
        /// </summary>
        public void resetPlayersTextColor()
        {
            Color32 playerTextAliveColor = new Color32(255, 255, 255, 255);
            foreach (Transform child in seerCheckPlayerContainer)
            {
                child.transform.Find("playerText").GetComponent<TextMeshProUGUI>().color = playerTextAliveColor;
            }
            foreach (Transform child in werewolfTargetPlayerContainer)
            {
                child.transform.Find("playerText").GetComponent<TextMeshProUGUI>().color = playerTextAliveColor;
            }
            foreach (Transform child in votingPlayerContainer)
            {
                child.transform.Find("playerText").GetComponent<TextMeshProUGUI>().color = playerTextAliveColor;
            }
        }

        /// <summary>
        /// Rebuilds the night target list for this client's role from playersAlive, leaving out the
        /// player themself. A bodyguard cannot pick the player protected the night before.
        /// </summary>
        private void generatePlayersPrefab()
        {
            clearPlayerContainers();
            foreach (var p in playersAlive)
            {
                if (p.Key != Globals.user.userId)
                {
                    if (_isBodyguard && p.Key == _werewolfNetworkController.bodyguardLastUserIdProtected)
                    {
                        continue;
                    }

                    GameObject selectedPlayerTarget = Instantiate(playerTargetPrefab);
                    selectedPlayerTarget.transform.Find("playerText").GetComponent<TextMeshProUGUI>().text = p.Value;
                    selectedPlayerTarget.GetComponent<PlayerTarget>().userId = p.Key;
                    selectedPlayerTarget.GetComponent<PlayerTarget>().playerName = p.Value;
                    if (_isWerewolf)
                    {
                        selectedPlayerTarget.transform.SetParent(werewolfTargetPlayerContainer);
                        selectedPlayerTarget.GetComponent<PlayerTarget>().mainPlayerIsWerewolf = true;
                    }
                    else if (_isSeer)
                    {
                        selectedPlayerTarget.transform.SetParent(seerCheckPlayerContainer);
                        selectedPlayerTarget.GetComponent<PlayerTarget>().mainPlayerIsSeer = true;
                    }
                    else if (_isBodyguard)
                    {
                        selectedPlayerTarget.transform.SetParent(bodyguardPlayerContainer);
                        selectedPlayerTarget.GetComponent<PlayerTarget>().mainPlayerIsBodyguard = true;
                    }

                    // SetParent keeps the world transform by default, so the local scale is reset
                    // to 1 to undo any canvas scaling picked up on reparenting.
                    selectedPlayerTarget.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                }
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so each child list stays the same while
        /// its loop runs.
        /// </summary>
        private void clearPlayerContainers()
        {
            foreach (Transform child in werewolfTargetPlayerContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in seerCheckPlayerContainer)
            {
                Destroy(child.gameObject);
            }
            
            foreach (Transform child in bodyguardPlayerContainer)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds the day vote list with every living player except this one; unlike the night
        /// list, nobody is left out for the bodyguard.
        /// </summary>
        private void generatePlayersToVoteFor()
        {
            foreach (Transform child in votingPlayerContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (var p in playersAlive)
            {
                Debug.Log("generatePlayersToVoteFor " + p.Key + " " + p.Value);
                if (p.Key != Globals.user.userId)
                {
                    GameObject selectedPlayerTarget = Instantiate(playerVotePrefab);
                    selectedPlayerTarget.transform.SetParent(votingPlayerContainer);
                    selectedPlayerTarget.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    selectedPlayerTarget.transform.Find("playerText").GetComponent<TextMeshProUGUI>().text = p.Value;
                    selectedPlayerTarget.GetComponent<PlayerVote>().userId = p.Key;
                    selectedPlayerTarget.GetComponent<PlayerVote>().playerName = p.Value;
                }
            }
        }

        /// <summary>
        /// Dead players get no vote list and reset no tallies. The vote text is updated from the
        /// current alive count before the list and tallies are built.
        /// </summary>
        private void showingPlayersToVoteFor()
        {
            if (isDead)
            {
                return;
            }
            
            votingPlayersScroll.SetActive(true);
            UIWerewolfVotingController.instance.updateVoteToExecuteText();
            generatePlayersToVoteFor();
            // Each vote counts from no votes for the players still alive, so an earlier day's votes
            // do not add to it.
            _werewolfNetworkController.playerVotes.Clear();
            foreach (var p in playersAlive)
            {
                _werewolfNetworkController.playerVotes[p.Key] = 0;
            }

            // The number of votes the network controller expects: one per living player.
            _werewolfNetworkController.numOfPlayersVoting = playersAlive.Count;
        }

        /// <summary>
        /// Counts a phase down once a second, showing the phase name and the seconds left. From 60,
        /// the first label after one second reads 59, and it goes down to 0 without ever showing
        /// the start value. Reaching 0 in the opening discussion moves straight to night; after
        /// that, each end is reported and this loop stops until the next phase starts a new
        /// countdown.
        /// </summary>
        private IEnumerator<float> _timerCountdown(string state, int timeInput)
        {
            // MEC's one-frame wait: the state flag below is set only after setTimerStates, which
            // started this coroutine, has cleared all three flags at its end.
            yield return float.NegativeInfinity;
            _isTimer = true;
            if (state == "Discussion")
            {
                _isDiscussion = true;
            } 
            else if (state == "Night")
            {
                _isNight = true;
            } 
            else if (state == "Vote")
            {
                _isVote = true;
            }

            // The loop also ends when game over clears _isTimer.
            while (_isTimer)
            {
                yield return Timing.WaitForSeconds(1f);
                timeInput--;
                timerText.text = state + " " + timeInput.ToString();

                if (timeInput <= 0)
                {
                    // The opening discussion ends without waiting for the other players.
                    if (!_isFirstDay)
                    {
                        setTimerStates(timerStates.night);
                        _isFirstDay = true;
                        yield break;
                    }
                    else
                    {
                        onSelfTimerEnd();
                        _isTimer = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only living players report the end of their countdown.
        /// </summary>
        private void onSelfTimerEnd()
        {
            if (isDead){
                return;
            }
            _werewolfNetworkController.sendEventTimerEnd(Globals.user.userId);
        }

        /// <summary>
        /// Resets the network controller's count of finished timers and moves on: discussion goes
        /// to vote, night to discussion, and vote to night.
        /// </summary>
        public void onTimerEndForAllPlayers()
        {
            _werewolfNetworkController.playersTimerEnd = 0;
            if (_isDiscussion)
            {
                setTimerStates(timerStates.vote);
            } 
            else if (_isNight)
            {
                setTimerStates(timerStates.discussion);
            } 
            else if (_isVote)
            {
                setTimerStates(timerStates.night);
            }
        }

        /// <summary>
        /// Starts a phase. A discussion first sends the night's actions and fades the night out, a
        /// night fades in and shows the role panels, and a vote shows the list to the living. All
        /// three flags are cleared last, after the new countdown has started.
        /// </summary>
        private void setTimerStates(timerStates state)
        {
            switch (state)
            {
                case timerStates.discussion:
                    sendCharacterActivities();
                    setGameUIState(UIGameState.dayTime);
                    Timing.RunCoroutine(_timerCountdown("Discussion", DAY_TIME));
                    break;

                case timerStates.night:
                    playNightTime(true);
                    Timing.RunCoroutine(_timerCountdown("Night", NIGHT_TIME));
                    break;

                case timerStates.vote:
                    if (!isDead)
                    {
                        showingPlayersToVoteFor();
                    }
                    Timing.RunCoroutine(_timerCountdown("Vote", VOTE_TIMER));
                    break;
            }
            _isDiscussion = false;
            _isNight = false;
            _isVote = false;
        }

        /// <summary>
        /// Sends this client's night action at dawn. While any bodyguard lives, only the
        /// bodyguard's choice is sent here and the werewolf's kill is left to checkWerewolfKill;
        /// with no bodyguard left, the werewolf sends the kill directly.
        /// </summary>
        private void sendCharacterActivities()
        {
            if (_bodyguardsAlive > 0)
            {
                if (_isBodyguard && !isDead)
                {
                    _werewolfNetworkController.sendEventBodyguardProtectPlayer(_werewolfNetworkController.bodyguardUserIdToProtect);
                }
            }
            else if (_isWerewolf && !isDead)
            {
                _werewolfNetworkController.sendEventWerewolfKillPlayer(werewolfUserIdToKill);
                // Cleared so the next night starts with no target, which is sent as an empty id
                // and kills nobody.
                werewolfUserIdToKill = "";
            }
        }

        /// <summary>
        /// Sends the werewolf's kill outside sendCharacterActivities, which skips it while a
        /// bodyguard lives; the target is cleared after sending.
        /// </summary>
        public void checkWerewolfKill()
        {
            if (_isWerewolf && !isDead)
            {
                _werewolfNetworkController.sendEventWerewolfKillPlayer(werewolfUserIdToKill);
                werewolfUserIdToKill = "";
            }
        }

        /// <summary>
        /// Values outside the enum return without any change.
        /// </summary>
        public void setGameUIState(UIGameState state)
        {
            switch (state)
            {
                default:
                    return;

                case UIGameState.dayTime:
                    bodyguardUI.SetActive(false);
                    seerUI.SetActive(false);
                    werewolfUI.SetActive(false);
                    villagerUI.SetActive(false);
                    playNightTime(false);
                    break;

                case UIGameState.gameover:
                    // Ends the running countdown loop.
                    _isTimer = false;
                    youAreDeadText.SetActive(false);
                    bodyguardUI.SetActive(false);
                    seerUI.SetActive(false);
                    werewolfUI.SetActive(false);
                    villagerUI.SetActive(false);
                    playNightTime(false);
                    votingPlayersScroll.SetActive(false);
                    // Only the host can start another round.
                    if (isHost)
                    {
                        playAgainButton.SetActive(true);
                    }

                    break;

                case UIGameState.werewolfNight:
                    break;

                case UIGameState.villagerNight:
                    break;
            }
        }
        
        public enum UIState
        {
            mainMenu,
            enterRoom,
            host,
            player,
            game
        }

        private enum timerStates
        {
            discussion,
            night,
            vote
        }

        /// <summary>
        /// Switches menu screens; game swaps to the game canvases and starts the 20 second opening
        /// discussion, which has no phase flag and so ends through the first-day branch of
        /// _timerCountdown.
        /// </summary>
        public void setUIState(UIState state)
        {
            switch (state)
            {
                default:
                    return;

                case UIState.mainMenu:
                    enterRoomScreen.SetActive(false);
                    mainMenu.SetActive(true);
                    break;

                case UIState.enterRoom:
                    hostScreen.SetActive(false);
                    playerScreen.SetActive(false);
                    enterRoomScreen.SetActive(true);
                    // Leaving the host or player screen drops the group and the known names, so
                    // resetPlayerRoles then reads a player count of 0.
                    _werewolfNetworkController.clearPlayersGroup();
                    _werewolfNetworkController.userIdAndName.Clear();
                    resetPlayerRoles();
                    break;

                case UIState.host:
                    enterRoomScreen.SetActive(false);
                    hostScreen.SetActive(true);
                    startGameButton.SetActive(true);
                    hostRoomCodeTitle.text = "Room Code:\n" + _werewolfNetworkController.roomCode;
                    break;

                case UIState.player:
                    enterRoomScreen.SetActive(false);
                    playerScreen.SetActive(true);
                    playerRoomCodeTitle.text = "Room Code:\n" + _werewolfNetworkController.roomCode;
                    break;

                case UIState.game:
                    mainMenuCanvas.SetActive(false);
                    selfGameCanvas.SetActive(true);
                    cameraGameCanvas.SetActive(true);
                    Timing.RunCoroutine(_timerCountdown("First Discussion", FIRST_DAY_TIME));
                    break;
            }
        }
    }
}
