/*
 * Records the link that opened or reached the app in Globals.urlDeepLink, taking it from the
 * launch URL, Unity's deepLinkActivated event and the Branch session callback. Only the runtime
 * event extracts the c channel id and raises EventManager's eventDeepLink; the other two paths
 * just store a URL. getShareLinkChannel builds the outgoing join link for the current channel.
 */
using System;
using UnityEngine;

namespace DorreRel
{
    public class UIDeepLinkController : MonoBehaviour
    {
        public static UIDeepLinkController instance;     

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // for deep links
            initDeepLink();

            // for branch.io deep links
            Branch.initSession(CallbackWithBranchUniversalObject);
        }

        // Callback with branch io universal object
        void CallbackWithBranchUniversalObject(BranchUniversalObject buo, BranchLinkProperties linkProps, string error)
        {
            // On a Branch error the stored link is left untouched.
            if (error != null)
            {
                Console.WriteLine("Error : " + error);
                return;
            }

            if (linkProps.controlParams.Count > 0)
            {
                Console.WriteLine("Deeplink params : " + buo.ToJsonString() + linkProps.ToJsonString());
                // The link that opened the app is stored as the app's own share link, for the auto-join to use.
                if (linkProps.controlParams.ContainsKey("c"))
                {
                    // Start runs initDeepLink before Branch.initSession, so a c value here
                    // replaces the launch URL stored there, rebuilt in the same form that
                    // getShareLinkChannel produces.
                    Globals.urlDeepLink = "yas://join?c=" + linkProps.controlParams["c"];
                }
            }
        }

        private void initDeepLink()
        {
            Application.deepLinkActivated += onDeepLinkActivated;
            // Without a launch URL the global is set to an empty string rather than left as it
            // was.
            if (!string.IsNullOrEmpty(Application.absoluteURL))
            {
                Globals.urlDeepLink = Application.absoluteURL;
            }
            else
            {
                Globals.urlDeepLink = "";
            }
        }

        private void onDeepLinkActivated(string url)
        {
            Globals.urlDeepLink = url;
            // The channel id is read from the c parameter, the same parameter that
            // getShareLinkChannel writes.
            string channelId = Parser.getStringFromUrlParametersString(url, "c");
            Debug.Log("[UIDeepLinkController] channelId c: " + channelId + " url: " + url);

            EventManager.instance.eventDeepLink.Invoke(channelId);
        }

        public string getShareLinkChannel()
        {
            return "yas://join?c="+Globals.channelId;
        }
    }
}
