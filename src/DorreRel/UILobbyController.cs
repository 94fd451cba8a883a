/*
 * Drives the lobby screen's UI: the slide-up games and friends lists, the toolbar buttons, the
 * profile, invite and blocked-user panels, and a loading overlay. Most tap and scroll handlers go
 * through SetUIState, whose switch turns the toolbar buttons (leave, microphone, friends, games,
 * record) on or off as a group and calls the friends, rooms and tables managers. The number of
 * entries in the room component's uids list decides three things: the selfies background, the
 * leave button's opacity and whether game cards can be tapped. Start must run before anything uses
 * the static instance or the cached sibling components. Start also subscribes to the invite,
 * friend-list and status events, and OnDestroy removes the same three handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using TMPro;
using System.Linq;

namespace DorreRel
{
	/// <summary>
	/// Expects DorreRelAuth, DorreRelRoom and FriendsManager on the same GameObject, because Start
	/// fetches them with GetComponent.
	/// </summary>
	public class UILobbyController : MonoBehaviour
	{

		/// <summary>
		/// Set in Start, so code that reads it before then gets null.
		/// </summary>
		public static UILobbyController instance;

		public Animator gamesList;

		/* Profile */
		public UserProfile userProfile;

		public GameObject loadingBoxOverlayCanvas;
		public TextMeshProUGUI loadingBoxText;
		/// <summary>
		/// updateBackground switches this between background01 drawn in white and no texture drawn
		/// in black.
		/// </summary>
		public RawImage selfiesBackground;
		public Texture background01;
		public GameObject leaveChannelWarning;

		public GameObject lutButton;
		public RawImage lutButtonColor;
		public GameObject lutBar;
		public GameObject roomFullText;
		public GameObject recordButton;

		/* Friends */
		[Header ("Friends")]
		public VerticalSwipe friendsListVerticalSwipe;
		public GameObject friendsListButton;
		public Image friendsListTransparent;
		public GameObject friendProfile;
		public RectTransform friendsListContent;
		public GameObject tablesScrollViewContainer;
		public Animator closeFriendsListBG;

		/* Games */
		[Header ("Games")]
		public VerticalSwipe gamesListVerticalSwipe;
		public GameObject gamesListButton;

		public Image gamesListTransparent;


		[Header ("Game Overlay Warnings")]

		public GameObject badJokesOverlayWarning;
		public GameObject laughChallengeOverlayWarning;
		public GameObject whisperChallengeOverlayWarning;
		public GameObject whisperChallengeKoreaOverlayWarning;

		[Space (7)]
		public Transform gameListContainer;

		[Header ("Lobby")]
		public GameObject microphone;
		public GameObject leaveButton;
		public GameObject profile;

		[Header ("Profile")]
		public GameObject notificationDot;
		public GameObject profileButton;

		[Header ("Invites")]
		public GameObject userInvite;
		public GameObject invitesList;

		public InvitesScrollView invitesListScrollView;

		[Header ("Blocks")]
		public GameObject blockedUsersList;
		public BlockedUsersScrollView blocksScrollView;


		/// <summary>
		/// Sibling components cached in Start. They stay null until then, so any method that uses
		/// them throws a NullReferenceException if called earlier.
		/// </summary>
		private DorreRelAuth _dorreRelAuth;
		private DorreRelRoom _dorreRelRoom;
		private FriendsManager _friendsManager;

		void Start ()
		{
			instance = this;
			_dorreRelAuth = GetComponent<DorreRelAuth>();
			_dorreRelRoom = GetComponent<DorreRelRoom>();
			_friendsManager = GetComponent<FriendsManager>();
			// Needs EventManager.instance to exist by this point. OnDestroy removes the same
			// handlers so the event manager does not keep calling into a destroyed controller.
			addListeners();
		}

		void addListeners ()
		{
			EventManager.instance.eventInvite.AddListener(onEventInvite);
			EventManager.instance.eventLoadedFriendList.AddListener(onEventLoadedFriendList);
			EventManager.instance.eventStatus.AddListener(onEventStatus);
		}

		void OnDestroy ()
		{
			EventManager.instance.eventInvite.RemoveListener(onEventInvite);
			EventManager.instance.eventLoadedFriendList.RemoveListener(onEventLoadedFriendList);
			EventManager.instance.eventStatus.RemoveListener(onEventStatus);
		}

		public void updateBackground ()
		{
			// Example: with two uids the background texture shows in white; with one or zero it is
			// cleared to black. The leave button's opacity is then refreshed from the same count.
			if (_dorreRelRoom.uids.Count > 1)
			{
				selfiesBackground.texture = background01;
				selfiesBackground.color = Color.white;
			}
			else
			{
				selfiesBackground.texture = null;
				selfiesBackground.color = Color.black;
			}

			updateLeaveRoomButton();
		}

		private void updateLeaveRoomButton ()
		{
			// cant leave if you are the only one in the room or if you are not in the room yet
			if (Globals.isJoinedRoom || _dorreRelRoom.uids.Count > 1)
			{
				// Full opacity when Globals.isJoinedRoom is set or the room holds at least two
				// uids. For example, one uid while not joined gives alpha 0.5. Only the Image
				// colour changes here; the button's active state is left alone.
				leaveButton.GetComponent<Image>().color = new Color(1, 1, 1, 1);
			}
			else
			{
				leaveButton.GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
			}
		}

		/* Show Loading Overlay */
		public void enableLoadingBoxOverlayCanvas (bool isEnable, string status = "loading")
		{
			loadingBoxOverlayCanvas.SetActive(isEnable);
			// The status text is written even when hiding, so hiding without passing a status
			// resets the text to "loading".
			loadingBoxText.text = status;
		}

		public void setUIToLobby ()
		{
			SetUIState(UIState.lobby);
		}

		public void showRoomFullText (bool isShow)
		{
			roomFullText.SetActive(isShow);
		}

		public void onTapGameReady ()
		{
			SetUIState(UIState.tappedReady);
		}

		public void onTapShowGamesList ()
		{
			SetUIState(UIState.showGamesList);
			// SetUIState rebuilds the visible game cards before the swipe view moves. Screen 0 is
			// the list's open position and screen 1 its hidden one, as HideGamesList uses.
			gamesListVerticalSwipe.GoToScreen(0);
		}

		/* Used for when game has lobby tip */
		public void HideGamesListOnGameStart ()
		{
			// Moves the list only when it is open on screen 0. It does not call SetUIState, so the
			// toolbar buttons stay as they are.
			if (gamesListVerticalSwipe.CurrentScreen == 0)
			{
				gamesListVerticalSwipe.GoToScreen(1);
			}
		}

		public void HideGamesList ()
		{
			SetUIState(UIState.hideGamesList);
			gamesListVerticalSwipe.GoToScreen(1);
		}

		/// <summary>
		/// The scroll variants change the UI state without calling GoToScreen, unlike the tap
		/// handlers, which also move the swipe view.
		/// </summary>
		public void ScrollShowGamesList ()
		{
			SetUIState(UIState.showGamesList);
		}

		public void ScrollHideGamesList ()
		{
			SetUIState(UIState.hideGamesList);
		}

		public void onTapFriendsListButton ()
		{
			AnalyticsManager.tapButton("onTapFriendsListButton", "");
			TapticManager.Impact(ImpactFeedback.Light);
			SetUIState(UIState.showFriendsList);
			friendsListVerticalSwipe.GoToScreen(0);
		}

		public void loadFriendsThenShow ()
		{
			// Turns the toolbar buttons back on, hides the games list, and asks FriendsManager for
			// suggested friends and then the friend list.
			SetUIState(UIState.loadFriendsList);
		}

		public void initFriendsListSlideUp ()
		{
			// Hides the same controls as the showFriendsList state, but without going through
			// SetUIState. As a result there is no fast UI mode, no background fade and no friend
			// loading.
			leaveButton.SetActive(false);
			microphone.SetActive(false);
			friendsListButton.SetActive(false);
			gamesListButton.SetActive(false);
			recordButton.SetActive(false);
			gamesListVerticalSwipe.gameObject.SetActive(false);
		}

		public void onTapShowBlocksScrollView ()
		{
			blockedUsersList.SetActive(true);
			blocksScrollView.showBlockedUsers();
		}

		public void onTapHideBlocksScrollView ()
		{
			blockedUsersList.SetActive(false);
		}


		public void HideFriendsList ()
		{
			SetUIState(UIState.hideFriendsList);
			friendsListVerticalSwipe.GoToScreen(1);
		}

		public void ScrollShowFriendsList ()
		{
		}

		public void ScrollHideFriendsList ()
		{
			SetUIState(UIState.hideFriendsList);
		}

		public void showToolbar ()
		{
			SetUIState(UIState.showToolBar);
		}

		public void hideToolbar ()
		{
			SetUIState(UIState.hideToolBar);
		}

		public void onTapShowProfile ()
		{
			// The frame rate is set to 30 while the profile is open and to 20 once it closes;
			// onTapSignOut sets it to 60.
			UIUtils.setFPSto30();
			profile.SetActive(true);
			UISettingsController.instance.checkSavedSettings();
		}

		public void onTapHideProfile ()
		{
			UIUtils.setFPSto20();
			profile.SetActive(false);
			UISettingsController.instance.disableNotificationsAnimator();
		}

		public void ontTapOpenUserProfile (User user)
		{
			// The messages controller's isOpen flag stays set while the friend profile shows, and
			// onTapCloseUserProfile clears it.
			UIMessagesController.instance.isOpen = true;
			friendProfile.SetActive(true);
			userProfile.init(user);
		}

		public void onTapCloseUserProfile ()
		{
			UIMessagesController.instance.isOpen = false;
			friendProfile.SetActive(false);
		}

		public void onTapShowInvites ()
		{
			invitesList.SetActive(true);
			// The notification dot is cleared before the request returns. If getInvites fails, the
			// list stays open but unfilled and the error is only logged.
			notificationDot.SetActive(false);
			
			
			NetworkAPIManager.getInvites(delegate(List<User> users)
			{
				// uses this instead of initInvitesScrollView because can filter its just a list of users here
				invitesListScrollView.initInviteUsers(users);
			}, delegate(string error)
			{
				Debug.Log("error showing invites");
			});
		}

		public void onTapHideInvites ()
		{
			invitesList.SetActive(false);
		}

		public void onTapHideInvite ()
		{
			userInvite.SetActive(false);
		}

		public void onTapLeaveChannel ()
		{
			DorreRelRoom.instance.onTapLeaveChannel();
			leaveChannelWarning.SetActive(false);
		}

		public void onTapSignOut ()
		{
			UIUtils.setFPSto60();

			// Both swipe views are reactivated before signing out, because the list states may
			// have left them inactive.
			friendsListVerticalSwipe.gameObject.SetActive(true);
			gamesListVerticalSwipe.gameObject.SetActive(true);
			profile.SetActive(false);

			_dorreRelAuth.onTapSignOut();
		}

		public void startGame ()
		{
			SetUIState(UIState.startGame);
		}

		public void leftChannel ()
		{
			SetUIState(UIState.leftChannel);
		}

		public void updateGameGalleryCards ()
		{
			// Game cards can be tapped only when the room holds at least two uids. With one or
			// none, each of the four warning overlays shows and the Button on the overlay's parent
			// card is disabled.
			if (_dorreRelRoom.uids.Count > 1)
			{
				// Bad jokes
				badJokesOverlayWarning.SetActive(false);
				badJokesOverlayWarning.transform.parent.GetComponent<Button>().enabled = true;
			
				// Laugh Challenge
				laughChallengeOverlayWarning.SetActive(false);
				laughChallengeOverlayWarning.transform.parent.GetComponent<Button>().enabled = true;

				// Whisper Challenge
				whisperChallengeOverlayWarning.SetActive(false);
				whisperChallengeOverlayWarning.transform.parent.GetComponent<Button>().enabled = true;

				// Whisper Challenge Korea
				whisperChallengeKoreaOverlayWarning.SetActive(false);
				whisperChallengeKoreaOverlayWarning.transform.parent.GetComponent<Button>().enabled = true;
			}
			else
			{
				// Bad jokes
				badJokesOverlayWarning.SetActive(true);
				badJokesOverlayWarning.transform.parent.GetComponent<Button>().enabled = false;
			
				// Laugh Challenge
				laughChallengeOverlayWarning.SetActive(true);
				laughChallengeOverlayWarning.transform.parent.GetComponent<Button>().enabled = false;

				// Whisper Challenge
				whisperChallengeOverlayWarning.SetActive(true);
				whisperChallengeOverlayWarning.transform.parent.GetComponent<Button>().enabled = false;
				
				// Whisper Challenge Korea
				whisperChallengeKoreaOverlayWarning.SetActive(true);
				whisperChallengeKoreaOverlayWarning.transform.parent.GetComponent<Button>().enabled = false;
			}
		}

		public void onTapGameWarning ()
		{
			// Runs through MEC's Timing so the list hides one frame after the tap, outside the
			// button's own click handling.
			Timing.RunCoroutine(_tappingGameWarning());
		}

		IEnumerator<float> _tappingGameWarning ()
		{
			yield return Timing.WaitForOneFrame;
			HideGamesList();
			yield return Timing.WaitForOneFrame;
			yield return Timing.WaitForSeconds(0.25f);
		}

		private void refreshingFriendsList ()
		{
			// Resets the friends list content to the top. hideFriendsList invokes this by name
			// with a 0.5 s delay, so renaming the method breaks that Invoke.
			friendsListContent.anchoredPosition = new Vector2(0, 0);
		}

		private void showGames ()
		{
			// The visible games are the "default" list followed by the list keyed by
			// Globals.clubFilter. For example, default [a, b] plus club [c] gives [a, b, c].
			List<string> gameList = new List<string>();
			
			if (Config.GAME_LIST.ContainsKey("default"))
			{
				gameList = gameList.Concat(Config.GAME_LIST["default"] as List<string>).ToList();
			}

			Debug.Log("[UILobbyController] showGames gameList concat: " + gameList.Count);
			
			// If clubFilter is "default", those games are added twice. Only membership is checked
			// below, so the duplicates change nothing.
			if (Config.GAME_LIST.ContainsKey(Globals.clubFilter))
			{
				gameList = gameList.Concat(Config.GAME_LIST[Globals.clubFilter] as List<string>).ToList();
			}

			for (int i = 0; i < gameList.Count; i++)
			{
				Debug.Log("[UILobbyController] showGames gameList: " + gameList[i] );
			}
			
			foreach (Transform game in gameListContainer)
			{
				// A child of gameListContainer is shown only if its GameObject name exactly
				// matches an entry in the list; every other child is deactivated.
				game.gameObject.SetActive(gameList.Contains(game.name));
			}
		}

		public enum UIState { lobby, ready, tappedReady, loadFriendsList, showGamesList, hideGamesList, showFriendsList, hideFriendsList, startGame, leftChannel, showToolBar, hideToolBar }

		/// <summary>
		/// Each case sets the controls it cares about to fixed values rather than toggling them, so
		/// applying the same state twice gives the same result.
		/// </summary>
		public void SetUIState (UIState state)
		{
			switch (state)
			{
				case UIState.showGamesList:
					showGames();
					updateGameGalleryCards();

					// When Globals.cantConnectAgora is set, only the games swipe view is switched.
					// The toolbar buttons and fast UI mode are left untouched.
					if (Globals.cantConnectAgora)
					{
						gamesListVerticalSwipe.gameObject.SetActive(true);
					}
					else
					{
						// Fast UI mode is on while a list covers the screen, and hideGamesList
						// turns it off again.
						UIUtils.setFastUI(true);
						leaveButton.SetActive(false);
						microphone.SetActive(false);
						friendsListButton.SetActive(false);
						gamesListButton.SetActive(false);
						recordButton.SetActive(false);
						friendsListVerticalSwipe.gameObject.SetActive(false);

						Debug.Log("ui state showGamesList");
					}
				break;

				case UIState.hideGamesList:
					if (Globals.cantConnectAgora)
					{
						gamesListVerticalSwipe.gameObject.SetActive(false);
					}
					else
					{
						UIUtils.setFastUI(false);
						// Hiding the games list also closes the LUT bar. The microphone and record
						// button are not switched back on in this case.
						lutBar.SetActive(false);
						leaveButton.SetActive(true);
						friendsListButton.SetActive(true);
						gamesListButton.SetActive(true);
					}
				break;

				case UIState.loadFriendsList:
					// so when slide up to friendlist, the tables/rooms are still visible--hide
					leaveButton.SetActive(true);
					friendsListButton.SetActive(true);
					gamesListButton.SetActive(true);
					gamesListVerticalSwipe.gameObject.SetActive(false);
					_friendsManager.showSuggestedFriends();
					_friendsManager.loadFriends();

					closeFriendsListBG.Play("friendsListBG_fadeIn");
				break;

				case UIState.showFriendsList:
					Debug.Log("[UILobbyController] showFriendsList");

					UIUtils.setFastUI(true);
					leaveButton.SetActive(false);
					microphone.SetActive(false);
					friendsListButton.SetActive(false);
					gamesListButton.SetActive(false);
					recordButton.SetActive(false);
					gamesListVerticalSwipe.gameObject.SetActive(false);
					closeFriendsListBG.Play("friendsListBG_fadeIn");

					// Chooses what the list shows. If Globals.isShowingFriendsList is set, it
					// shows friends. Otherwise, if the tables view is active, it clears and
					// reloads the current room's tables. Failing both, it opens the college menu's
					// room tab.
					if (Globals.isShowingFriendsList)
					{
						_friendsManager.showFriends();
					}
					else if (tablesScrollViewContainer.activeSelf)
					{
						Debug.Log("[UILobbyController] tableScrollViewPreviews localRoomId: " + Globals.localRoomId);
						TablesManager.instance.clearTableScrollView();
						RoomsManager.instance.loadRoom(Globals.localRoomId);
					}
					else
					{
						UICollegeMenuController.instance.onTapRoomTab();
					}

					// Frees assets no longer referenced after the view switch; Unity runs this
					// unload asynchronously.
					Resources.UnloadUnusedAssets();
				break;

				case UIState.hideFriendsList:
					Debug.Log("hideFriendsList");

					// The showToolBar case also sets refreshFriendsList to false.
					_friendsManager.refreshFriendsList = false;
					UIUtils.setFastUI(false);
					UIGameInstructionsController.instance.showLobbyToolTips();
					
					leaveButton.SetActive(true);
					friendsListButton.SetActive(true);
					gamesListButton.SetActive(true);
					_friendsManager.clearSearchUsersField();
					Invoke("refreshingFriendsList", 0.5f);
					gamesListVerticalSwipe.gameObject.SetActive(true);
					closeFriendsListBG.Play("friendsListBG_fadeOut");

					// Channel events are unsubscribed and rooms and tables are cleared only for an
					// authenticated user.
					if (AuthenticationManager.isAuthenticated())
					{
						RoomsManager.instance.unsubscribeChannelEvents(); // so users arent sent to a table they arent in
						RoomsManager.instance.clearRooms();
						TablesManager.instance.clearTables();
					}

					Resources.UnloadUnusedAssets();
				break;

				case UIState.showToolBar:
					_friendsManager.refreshFriendsList = false;
					UIUtils.setFastUI(false);
					leaveButton.SetActive(true);
					friendsListButton.SetActive(true);
					gamesListButton.SetActive(true);
				break;

				case UIState.hideToolBar:
					leaveButton.SetActive(false);
					microphone.SetActive(false);
					friendsListButton.SetActive(false);
					gamesListButton.SetActive(false);
					recordButton.SetActive(false);
				break;
			}
		}

		void onEventLoadedFriendList (bool isEventLoadedFriendList)
		{
		}

		void onEventStatus (EventData eventData)
		{
			object data = eventData.data;

			Debug.Log("[UILobbyController] onEventStatus: " + Json.Serialize(data));

			// Missing fields fall back to "" and false, so a payload without them only produces
			// the log line above.
			string userId = Parser.getString(data, "userId", "");
			bool isOnline = Parser.getBoolean(data, "isOnline", false);

			if (isOnline)
			{
				Debug.Log("[UILobbyController] " + userId + " has logged on!");
			}
		}

		void onEventInvite (EventData eventData)
		{
			object data = eventData.data;
			// Each field defaults to an empty string, so a missing or unrecognised state matches
			// no case and only the log runs.
			string state = Parser.getString(data, "state", "");
			string userId = Parser.getString(data, "userId", "");
			string invitingUserId = Parser.getString(data, "invitingUserId", "");
			string invitedUserId = Parser.getString(data, "invitedUserId", "");

			Debug.Log("[UILobbyController] onEventInvite: " + Json.Serialize(data));

			switch(state)
			{
				case "inviting":

					userInvite.SetActive(true);
					// Shows the invite popup for the sending userId; onTapHideInvite closes it.
					userInvite.GetComponent<UserInvite>().init(userId);
				break;

				case "friend":

					/* Notification coming that the user you sent request to has accepted your friend invite */
					Dictionary<string, object> request = new Dictionary<string, object>();
					request.Add("userId", userId);

					// Fetches the user who accepted, then reloads friends unless a user search is
					// in progress, so search results are not replaced. Errors are ignored.
					NetworkAPIManager.getUser(request, delegate(User user)
					{		
						Debug.Log(user.name + " @" + user.username + " accepted your friend request");
						if (!FriendsManager.instance.isSearching)
						{
							FriendsManager.instance.loadFriendsAfterAcceptInvite();
						}
						
					}, delegate(string error)
					{
					});

				break;
			}
		}
	}
}
