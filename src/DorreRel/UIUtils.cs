using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// Frame-rate and UI-speed switches the screens flip as panels open and close.
    /// </summary>
    public static class UIUtils {
        public static void setFPSto20() {
            Application.targetFrameRate = 20;
        }

        public static void setFPSto30() {
            Application.targetFrameRate = 30;
        }

        public static void setFPSto60() {
            Application.targetFrameRate = 60;
        }

        /// <summary>
        /// True while a panel covers the call. It sets Globals.isSkipPushFrame, the flag under which
        /// frames pushed to the call are thinned out by Config.SKIP_FRAMES_UI so the panel stays
        /// quick, and restarts the skip counter.
        /// </summary>
        public static void setFastUI(bool isFastUI) {
            Globals.isSkipPushFrame = isFastUI;
            Globals.counterSkipPushFrames = 0;
        }
    }
}
