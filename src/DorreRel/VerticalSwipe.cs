using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// Pages up and down through its child screens, each one screen as tall as this object below the
    /// one before. In the lobby screen 0 is the open list and screen 1 the list swiped away.
    /// </summary>
    public class VerticalSwipe : ScreenSwipe {
        /// <summary>
        /// The screen last gone to, which may still be sliding into place.
        /// </summary>
        public int CurrentScreen {
            get { return _currentScreen; }
        }

        protected override Vector2 screenStep() {
            return new Vector2(0f, -_rectTransform.rect.height);
        }
    }
}
