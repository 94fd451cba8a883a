using System;
using DorreRel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BNB;

namespace Player
{
    public static partial class Scenes
    {
        // The party-video app: sign-in, the lobby with its own channel, friends, messages, rooms, games and profile.
        static void DorreRelScene()
        {
            GameObject camera = Add("Main Camera", typeof(Camera), typeof(CameraDevice), typeof(CameraController), typeof(BanubaSDKManager));
            camera.tag = "MainCamera";
            Add("EventSystem", typeof(EventSystem));
            Add("DorreRel", typeof(DorreRelAuth), typeof(DorreRelRoom), typeof(PermissionsController), typeof(UILobbyController), typeof(GamesController),
                typeof(PlayerLayoutsController), typeof(AudioController), typeof(FriendsManager));
            foreach (Type controller in new[]
            {
                typeof(SplashScreenController), typeof(UIMessagesController), typeof(UICollegeMenuController), typeof(UIProfileController),
                typeof(UISettingsController), typeof(UIWarningController), typeof(UILutController), typeof(UIRatingsController),
                typeof(UIToolTipsController), typeof(UIGameInstructionsController), typeof(UIDeepLinkController), typeof(UIDebugController),
                typeof(RoomsManager), typeof(TablesManager), typeof(EventActionManager), typeof(MediaController)
            })
            {
                Add(controller.Name, controller);
            }
            Wire("mainCamera", camera);

            // The sign-in pages and the lobby's two slide-up lists, one child a screen.
            Pages<ScreenSwipe>("uiScreenSwipe", 9);
            Pages<ScreenSwipe>("logInScreenSwipe", 3);
            Pages<ScreenSwipe>("smsLogInScreenSwipe", 4);
            Pages<VerticalSwipe>("friendsListVerticalSwipe", 2);
            Pages<VerticalSwipe>("gamesListVerticalSwipe", 2);

            // The games list: a card a game, named by its key; the cards locked while alone carry their warning.
            GameObject games = Add("gameListContainer");
            foreach (string game in Config.GAME_SCENES.Keys)
            {
                Add(game, typeof(Button)).transform.SetParent(games.transform, false);
            }
            Wire("gameListContainer", games.transform);
            foreach ((string warning, string game) in new[] { ("badJokesOverlayWarning", "bad_jokes"), ("laughChallengeOverlayWarning", "laugh_challenge"),
                ("whisperChallengeOverlayWarning", "whisper_challenge"), ("whisperChallengeKoreaOverlayWarning", "whisper_challenge_korea") })
            {
                GameObject overlay = Add(warning);
                overlay.transform.SetParent(games.transform.Find(game), false);
                Wire(warning, overlay);
            }

            // A friend's profile, an incoming invite and the splash's closing circle, shut until one is opened.
            foreach ((string window, Type type) in new[] { ("friendProfile", typeof(UserProfile)), ("userInvite", typeof(UserInvite)), ("circleTransition", typeof(CircleTransition)) })
            {
                GameObject shut = Add(window, type);
                shut.SetActive(false);
                Wire(window, shut);
            }
            Wire("userProfile", UnityEngine.Object.FindObjectOfType<UserProfile>(true));
            Loaded(() =>
            {
                // A game's root object is given by the game's scene once it loads; the room's title shows in two texts.
                UnityEngine.Object.FindObjectOfType<GamesController>().gameRootObject = null;
                UnityEngine.Object.FindObjectOfType<DorreRelRoom>().roomTitleText.GetChild(1);
            });

            // One "room is full" text serves the lobby and the games button.
            GameObject roomFull = Add("roomFullText");
            roomFull.SetActive(false);
            Wire("roomFullText", roomFull);
            Wire("roomIsFullText", roomFull);

            // The windows, warnings and checks a saved scene holds shut, each one object for every field of its name.
            foreach (string window in new[]
            {
                "updateVersionWarningGroup", "lobbyCanvas", "loadingBoxAuthCanvas", "emailVerificationPage", "forgotPasswordScreen",
                "forgetPasswordNewPasswordScreen", "connectLoadingScreen", "contactsList", "emailCheck", "passwordCheck", "usernameCheck", "fullNameCheck",
                "ageCheck", "usernameLoginCheck", "passwordLoginCheck", "phoneWarning", "phoneLoginWarning", "notificationDot", "loadingBoxOverlayCanvas",
                "leaveChannelWarning", "lutBar", "profile", "invitesList", "blockedUsersList", "endGameWarning", "ratingsPrompt", "leaveFeedbackGroup",
                "rateUsGroup", "thankYou", "instructionsToolTip", "lobbyToolTips", "lutsToolTips"
            })
            {
                GameObject shut = Add(window);
                shut.SetActive(false);
                Wire(window, shut);
            }
        }

        // A swipe of `count` screens, one child each, given to the fields of that name.
        static void Pages<T>(string field, int count) where T : Component
        {
            GameObject swipe = Add(field, typeof(RectTransform), typeof(T));
            for (int i = 0; i < count; i++)
            {
                Add(field + " " + i, typeof(RectTransform)).transform.SetParent(swipe.transform, false);
            }
            Wire(field, swipe.GetComponent<T>());
        }
    }
}
