/*
 * Watches network reachability on a repeating timer, shows a warning while offline, and reconnects
 * once the network returns. It also sends repeating ping events while a ping event has switched
 * them on. Globals.isLostConnection carries the offline state from one poll to the next, and the
 * listener added in Start is removed in OnDestroy.
 */
using UnityEngine;

namespace DorreRel
{
    public class UIWarningController : MonoBehaviour
    {
        public static UIWarningController instance;

        public GameObject internetWarning;
        public GameObject noWifi;
        
        
        #region Unity Functions

        private void Start()
        {
            instance = this;
            // First check after 1 s, then every 3 s.
            InvokeRepeating("checkForInternet", 1f, 3f);
            addEventListener();
        }

        private void addEventListener()
        {
            EventManager.instance.eventPing.AddListener(onEventPing);
        }

        private void OnDestroy()
        {
            EventManager.instance.eventPing.RemoveListener(onEventPing);
        }
        
        #endregion
        
        #region App Logic
        public void checkForInternet()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                //If there is no internet connection, the following will occur:
                //Occurs regardless of whether or not the WiFi status bar is turned on or off
                internetWarning.SetActive(true);
                // Recorded so the next reachable poll knows to reconnect.
                Globals.isLostConnection = true;
                showNoWifiSign(true);
            }
            else //Internet connection is achieved
            {
                internetWarning.SetActive(false);
                if (Globals.isLostConnection)
                {
                    Debug.Log("[UIWarningController] checkForInternet isLossInternet");
                    // Reconnects to Globals.channelId only after a loss was recorded.
                    NetworkAPIManager.connect(Globals.channelId, true);
                    showNoWifiSign(false);
                }
            }
        }

        public void showNoWifiSign(bool isShow)
        {
            // The no-WiFi sign is shown or hidden only when Config.IS_DEBUG is set; otherwise the
            // call does nothing.
            if (!Config.IS_DEBUG) return;
            if (isShow)
            {
                noWifi.SetActive(true);
            }
            else
            {
                noWifi.SetActive(false);
            }
        }

        public void enableInternetWarning(bool isEnable)
        {
            internetWarning.SetActive(isEnable);
        }
        #endregion
        
        #region Events
        private void startPinging()
        {
            // First ping after 1 s, then every Config.PLAYER_INTERVAL_PING seconds; the same value
            // is sent in the ping as interval.
            InvokeRepeating("pinging", 1f, Config.PLAYER_INTERVAL_PING);
        }

        private void stopPinging()
        {
            CancelInvoke("pinging");
        }
        
        private void onEventPing(bool isEventPing)
        {
            // Each true event adds another repeating schedule, while one false event cancels all
            // of them, since CancelInvoke removes every invoke of that name.
            if (isEventPing)
            {
                startPinging();
            }
            else
            {
                stopPinging();
            }
        }

        private void pinging()
        {
            var data = new System.Collections.Generic.Dictionary<string, object>
            {
                {"userId", Globals.user.userId},
                {"channelId", Globals.channelId},
                {"interval", Config.PLAYER_INTERVAL_PING}
            };
            // Sends a ping event carrying the user, channel and interval.
            NetworkAPIManager.sendEvent("ping", data);
        }
        #endregion
    }
}
