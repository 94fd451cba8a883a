/*
 * Holds app-wide settings as mutable static fields: screen and video sizes, feature flags,
 * timeouts and ping intervals, service endpoints and keys, and tables that map game ids to scene
 * names, display names and game lists. Other classes read these fields directly; for example,
 * AnalyticsManager checks IS_ANALYTICS and IS_DEBUG, and AuthenticationManager sends VERSION_APP.
 * None of the fields is readonly, so any code can change one at runtime and every later reader
 * sees the new value.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DorreRel {
    public class Config
    {
        /// <summary>
        /// Reference layout size in portrait, 750 wide by 1334 tall.
        /// </summary>
        public static float SCREEN_WIDTH = 750;
        public static float SCREEN_HEIGHT = 1334;

        /// <summary>
        /// 360x640 has almost the same portrait shape as the 750x1334 reference screen, about 9:16.
        /// </summary>
        public static int VIDEO_WIDTH = 360;
        public static int VIDEO_HEIGHT = 640;
        public static int VIDEO_MIN_BITRATE = 750;
        public static int VIDEO_MAX_BITRATE = 1500;
        public static float PROFILE_IMAGE_SCALE_FACTOR = 0.5f;

        /// <summary>
        /// Sent as "version" when AuthenticationManager.init reconnects a stored session.
        /// </summary>
        public static string VERSION_APP = "0.0.0";
        public static string VERSION_BUNDLE = "2020.1";

        public static bool IS_PING = false;
        /// <summary>
        /// AnalyticsManager sends nothing unless IS_ANALYTICS is true and IS_DEBUG is false, so
        /// turning debug on silences analytics even when IS_ANALYTICS is set.
        /// </summary>
        public static bool IS_ANALYTICS = false;

        public static bool IS_DEBUG = false;
        public static bool IS_RESIZE_RECTS = false;
        public static bool IS_TEST_PUSH = false;

        public static long INTERVAL_INPUT_CHANGE = 350L;

        public static bool GAME_GALLERY_LOADED = false;
        public static bool IS_RECORDING_VIDEO = false;
        public static bool IS_RESIZE_RECT_PUSH_FRAME = true;
        public static bool IS_SINGLE_PLAYER = false;
        public static bool REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE = true;
        public static bool IS_MUTE_MIC = false;

        /// <summary>
        /// These timeouts mix float and long types, and only some carry a seconds note, so check
        /// the unit at each use before changing a value.
        /// </summary>
        public static float TIMEOUT_JOIN_CHANNEL = 5;
        public static float DELAY_REJOIN_CHANNEL = 3;
        public static long TIMEOUT_READY = 11; // seconds
        public static long TIMEOUT_GAME_READY = 11; // in seconds
        public static long TIMEOUT_START_VIDEO = 5; // seconds
        public static float DELAY_REFRESH_FRIENDS_LIST = 4; // seconds

        // Web Socket Pinging 
        public static float PLAYER_INTERVAL_PING = 30f; // interval in web socket
        public static float DM_INTERVAL_PING = 45;
        public static float TELTABEX_INTERVAL_PING = 30; //AWS web socket timeouts after 30 seconds
        public static float AMPLITUDE_INTERVAL_PING = 300; 
        public static float INTERVAL_WEBSOCKET_RECONNECT = 3600;

        public static float THRESHOLD_REJOIN_CONFERENCE = 2;
        public static float INTERVAL_REJOIN_CONFERENCE = 2;

        public static int NUM_OF_TABLES = 5;

        public static bool IS_NEW_FACES = false;

        public static string URL_API_SELFIE_APP = "https://api.selfie.example/production/";
        public static string URL_WEBSOCKET_DORREREL = "wss://socket.chat.example/production";
        public static string URL_AWS_S3 = "https://[bucket].s3.us-east-1.amazonaws.com/";

        public static string AWS_COGNITO_IDENTITY_POOL_ID = "YOUR_COGNITO_IDENTITY_POOL_ID";
        public static string AWS_SNS_PUSH_IOS = "YOUR_SNS_PLATFORM_APPLICATION_ARN_IOS";
        public static string AWS_SNS_PUSH_GOOGLE = "YOUR_SNS_PLATFORM_APPLICATION_ARN_GOOGLE";

        public static string GOOGLE_CONSOLE_PROJECT_ID = "YOUR_GOOGLE_PROJECT_ID";

        /// <summary>
        /// 4000 is about 66.7 minutes, slightly longer than the one hour noted.
        /// </summary>
        public static int AWS_REQUEST_VALID_FOR_SECONDS = 4000; //3600 is 1 hour

        public static string ACCESS_KEY_AWS_S3_UGC = "YOUR_AWS_ACCESS_KEY_ID";
        public static string ACCESS_SECRET_AWS_S3_UGC = "YOUR_AWS_SECRET_ACCESS_KEY";

        /// <summary>
        /// Upper limit on players in one game.
        /// </summary>
        public static int MAXIMUM_NUM_OF_PLAYERS = 6;

        public static string FEEDBACK_USERID = "1aOEC3PhPnc";
        public static string[] USERIDS_TEAM_YAS = {"SN65oN3GOys", "Ayii8wUGMOk", "rkEJilgkUgE"};

        /// <summary>
        /// Maps each game id to its scene name. GAME_NAMES uses the same ten ids for display names,
        /// so a game added to one map should also be added to the other.
        /// </summary>
        public static Dictionary<string,string> GAME_SCENES = new Dictionary<string, string>(){
            { "bad_jokes", "BadJokes" },
            { "dodgeball", "Dodgeball" },
            { "draw", "Draw" },
            { "gibberish", "NSFWGibberish" },
            { "laugh_challenge", "LaughChallenge" },
            { "reactionTime", "ReactionTime" },
            { "regularGibberish", "RegularGibberish" },
            { "what_am_i", "WhatAmI" },
            { "whisper_challenge", "WhisperChallenge" },
            { "whisper_challenge_korea", "WhisperChallengeKorea" }
        };

        public static Dictionary<string,string> GAME_NAMES = new Dictionary<string, string>(){
            { "bad_jokes", "Bad Jokes" },
            { "draw", "Nose Paint" },
            { "dodgeball", "Dodge Ball" },
            { "gibberish", "NSFW Gibberish" },
            { "laugh_challenge", "Laugh Challenge" },
            { "reactionTime", "Reaction Time" },
            { "regularGibberish", "Gibberish" },
            { "what_am_i", "What Am I?" },
            { "whisper_challenge", "Whisper Challenge" },
            { "whisper_challenge_korea", "Whisper Challenge Korea" }
        };

        /// <summary>
        /// The values are boxed as object, so readers must cast them back to List&lt;string&gt;.
        /// "default" holds nine ids, every game except whisper_challenge_korea, which alone makes
        /// up "inspireme".
        /// </summary>
        public static Dictionary<string,object> GAME_LIST = new Dictionary<string, object>()
        {
            { "default", new List<string>(){"bad_jokes", "dodgeball", "draw", "gibberish", "laugh_challenge", "reactionTime", "regularGibberish", "what_am_i", "whisper_challenge"} },
            { "inspireme", new List<string>(){"whisper_challenge_korea"} }
        };

        public static string BAD_JOKES_DEFAULT = "jokes";
        public static string DRAW_DEFAULT = "draw";
        public static string INSPIRE_ME_WHISPER_CHALLENGE_DEFAULT = "inspiremewhisper";
        public static string LAUGH_CHALLENGE_DEFAULT = "laugh";
        public static string NSFW_GIBBERISH_DEFAULT = "gibberish";
        public static string REGULAR_GIBBERISH_DEFAULT = "regularGibberish";
        public static string WHISPER_CHALLENGE_DEFAULT = "whisper";
        
        public static int SKIP_FRAMES_UI = 8; //how many frames to skip when the UI is open. At 30 fps, 8 frames means something like 3 times a second
        public static int SKIP_FRAMES_DEVICE = 0; //how many frames to skip for the frames captured from the device. At 30 fps, 8 frames means something like 3 times a second

        /// <summary>
        /// AnalyticsManager.initAmplitude passes this key to Amplitude.init.
        /// </summary>
        public static string AMPLITUDE_ID = "YOUR_AMPLITUDE_API_KEY";
        public static string AMPLITUDE_URL_API = "https://api.amplitude.com/2/httpapi";

        public static string WEB_RTC_SIGNALING_SERVER = "webrtc.signaling.example";
    }
}
