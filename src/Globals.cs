/*
 * Static fields hold session, room, connection, deep-link and toolbar-size state that any code can
 * read or change, with no locking or reset shown here. isUserSession checks the shared user for a
 * usable session.
 */
using Byn.Awrtc;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class Globals
{
    public static int counterSkipPushFrames;
    public static bool isReconnect;
    public static bool isReconnecting;
    public static bool isSkipPushFrame;
    public static bool isReadyToPlay;
    public static bool isPlayingGame;
    public static DorreRel.User user = new DorreRel.User();
    public static bool isAuthPhone;
    public static bool isFriendListRefreshed;
    public static bool isLostConnection;
    public static bool isCloseWebSocket;
    public static bool isConnecting;
    public static string fullName = "";
    public static string channelId = "";
    public static string roomId = "";
    public static string localRoomId = "";
    public static string phone = "";
    public static bool isShowRooms;
    public static bool isJoinedRoom;
    public static bool isShowingCollegeMenu;
    public static string urlDeepLink = "";
    public static bool cantConnectAgora;
    /// <summary>
    /// These two bools start true, while the other bool flags default to false.
    /// </summary>
    public static bool isPushFrame = true;
    public static bool isShowingFriendsList = true;
    public static string clubFilter = "";
    public static long amplitudeSessionId;

    /// <summary>
    /// Toolbar sizes are mutable statics, so a change lasts for the rest of the run.
    /// </summary>
    public static float widthToolbarDefault = 650f;
    public static float heightToolbarDefault = 60f;
    public static float widthToolbarGameWindowDefault = 650f;
    public static float heightToolbarGameWindowDefault = 60f;

    /// <summary>
    /// The check compares only against "", so a null userId or session counts as present and gives
    /// true.
    /// </summary>
    public static bool isUserSession()
    {
        if ((user.userId != "") && (user.session != ""))
        {
            return true;
        }
        return false;
    }
}
