/*
 * Static helpers that keep login, session and push-notification values in PlayerPrefs. Booleans
 * are stored as the int 1 or 0 and read back as true only when the stored value is exactly 1. The
 * session helpers copy userId and session between PlayerPrefs and Globals.user in both directions.
 */
using UnityEngine;

namespace DorreRel {
    public class Settings {
        public static bool isAuthenticated() {
            // GetInt returns 0 for a missing key, so a flag that was never set reads as false.
            var isAuthenticated = PlayerPrefs.GetInt("isAuthenticated");
            if (isAuthenticated != 1) {
                return false;
            }
            return true;
        }

        public static void setIsAuthenticated(bool isAuthenticated) {
            PlayerPrefs.SetInt("isAuthenticated", isAuthenticated ? 1 : 0);
        }

        public static void loadUserSession() {
            // Writes into Globals.user in place, so that object must already exist; missing keys
            // load as "".
            Globals.user.userId = PlayerPrefs.GetString("userId", "");
            Globals.user.session = PlayerPrefs.GetString("session", "");
            Debug.Log("[Settings] loadUserSession userId: " + Globals.user.userId);
            // Logs only whether a session exists, never its value.
            Debug.Log("[Settings] loadUserSession hasSession: " + (Globals.user.session != ""));
        }

        public static void saveUserSession() {
            // Overwrites both stored keys with the current Globals.user values, empty strings
            // included.
            PlayerPrefs.SetString("userId", Globals.user.userId);
            PlayerPrefs.SetString("session", Globals.user.session);
        }

        public static string getDeviceToken() {
            // With no default given, a missing key returns "".
            return PlayerPrefs.GetString("deviceToken");
        }

        public static void setDeviceToken(string deviceToken) {
            PlayerPrefs.SetString("deviceToken", deviceToken);
        }

        public static string getPushNotificationArn()
        {
            return PlayerPrefs.GetString("pushNotificationArn");
        }

        public static void setPushNotificationArn(string pushNotificationArn)
        {
            PlayerPrefs.SetString("pushNotificationArn", pushNotificationArn);
        }

        public static bool getIsPushInit()
        {
            Debug.Log("[Settings] getIsPushInit: " + (PlayerPrefs.GetInt("isPushInit") == 1));
            // Only a stored 1 counts as initialized; a missing key gives 0 and so false.
            return PlayerPrefs.GetInt("isPushInit") == 1;
        }

        public static void setIsPushInit(bool isPushInit) {
            PlayerPrefs.SetInt("isPushInit", isPushInit ? 1 : 0);
        }

        public static bool getIsRequestPushInit() {
            var isRequestPushInit = PlayerPrefs.GetInt("isRequestPushInit");
            if (isRequestPushInit != 1) {
                return false;
            }
            return true;
        }

        public static void setisRequestPushInit(bool isRequestPushInit) {
            PlayerPrefs.SetInt("isRequestPushInit", isRequestPushInit ? 1 : 0);
        }
    }
}
