using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// Pages sideways through its child screens. Each child is one screen as wide as this object and
    /// sits one step (a width to the right) from the one before; going to a screen slides this object
    /// back by as many steps, until that child is where the first one started, over tweenTime seconds.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScreenSwipe : MonoBehaviour {
        public float tweenTime = 0.25f;

        protected RectTransform _rectTransform;
        private Vector2 _firstScreenPosition;
        protected int _currentScreen;

        private bool _isTweening;
        private float _tweenElapsed;
        private Vector2 _tweenFrom;
        private Vector2 _tweenTo;

        void Awake() {
            initIfNeeded();
        }

        void Update() {
            if (!_isTweening) {
                return;
            }

            _tweenElapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(_tweenElapsed / tweenTime);
            _rectTransform.anchoredPosition = Vector2.Lerp(_tweenFrom, _tweenTo, Mathf.SmoothStep(0f, 1f, progress));

            if (progress >= 1f) {
                _isTweening = false;
            }
        }

        /// <summary>
        /// Screens are counted from 0; a number past either end stops at the first or last screen.
        /// While this object is inactive, or with no tween time, it jumps there at once.
        /// </summary>
        public void GoToScreen(int screen) {
            initIfNeeded();

            _currentScreen = Mathf.Clamp(screen, 0, Mathf.Max(0, transform.childCount - 1));
            Vector2 target = _firstScreenPosition - _currentScreen * screenStep();

            if (!isActiveAndEnabled || tweenTime <= 0f) {
                _isTweening = false;
                _rectTransform.anchoredPosition = target;
                return;
            }

            _tweenFrom = _rectTransform.anchoredPosition;
            _tweenTo = target;
            _tweenElapsed = 0f;
            _isTweening = true;
        }

        public void GoToNextScreen() {
            GoToScreen(_currentScreen + 1);
        }

        /// <summary>
        /// Runs once, on Awake or on the first call if that comes before: remembers where the first
        /// screen is shown and lays the child screens out one step apart.
        /// </summary>
        private void initIfNeeded() {
            if (_rectTransform != null) {
                return;
            }

            _rectTransform = GetComponent<RectTransform>();
            _firstScreenPosition = _rectTransform.anchoredPosition;

            Vector2 step = screenStep();
            for (int i = 0; i < transform.childCount; i++) {
                RectTransform screen = transform.GetChild(i) as RectTransform;
                if (screen != null) {
                    Vector2 position = screen.anchoredPosition;
                    screen.anchoredPosition = new Vector2(step.x == 0f ? position.x : i * step.x, step.y == 0f ? position.y : i * step.y);
                }
            }
        }

        /// <summary>
        /// From one child screen to the next: one width to the right.
        /// </summary>
        protected virtual Vector2 screenStep() {
            return new Vector2(_rectTransform.rect.width, 0f);
        }
    }
}
