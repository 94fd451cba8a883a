using UnityEngine;

namespace DorreRel {
    public static class MobileUtilities {
        /// <summary>
        /// Height in screen pixels of the on-screen keyboard, 0 while none is shown. includeInput
        /// asks for the text bar shown above the keyboard as well; the keyboard area the engine
        /// reports has no bar of its own apart from it, so both answers are the same here.
        /// </summary>
        public static int GetKeyboardHeight(bool includeInput) {
            if (!TouchScreenKeyboard.visible) {
                return 0;
            }
            return Mathf.RoundToInt(TouchScreenKeyboard.area.height);
        }
    }
}
