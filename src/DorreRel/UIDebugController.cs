/*
 * Draws a smoothed frame-time and FPS readout when Config.IS_DEBUG is set: Update keeps a running
 * average of frame time and OnGUI formats it into a red label. onTapSendDebugMessage is not gated
 * by the flag and sends a test event for the current user and channel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Wolf3D.ReadyPlayerMe.AvatarSDK;

namespace DorreRel {
    public class UIDebugController : MonoBehaviour {

        public GameObject reactionTimeCard;

        private float deltaTime = 0.0f;

        private void Start()
        {
            if (!Config.IS_DEBUG) { return; }
        }

        private void Update()
        {
            if (!Config.IS_DEBUG) {
                return;
            }

            // Exponential moving average with weight 0.1: from 0.016 s, a 0.026 s frame gives
            // 0.016 + 0.001 = 0.017 s. It starts at zero and climbs toward the real frame time
            // over the first frames.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        }

        void OnGUI()
        {
            if (!Config.IS_DEBUG)
            {
                return;
            }

            int w = Screen.width, h = Screen.height;

            GUIStyle style = new GUIStyle();

            // Height and font size are 2% of screen height with integer division, e.g. 1920 gives
            // 38; the -25 x offset moves the right-aligned text 25 px in from the right edge.
            Rect rect = new Rect(-25, 250, w, h * 2 / 100);
            style.alignment = TextAnchor.UpperRight;
            style.fontSize = h * 2 / 100;
            style.normal.textColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
            float msec = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(rect, text, style);
        }

        public void onTapSendDebugMessage()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("state", "test");
            parameters.Add("userId", Globals.user.userId);
            parameters.Add("channelId", Globals.channelId);

            NetworkAPIManager.sendEvent("test", parameters);
            Debug.Log("[UIDebugController] onTapSendDebugMessage");
        }
    }
}
