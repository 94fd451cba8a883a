using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// Pages up and down through its child screens. Each child is one screen as tall as this object
    /// and sits that many heights below the one before; going to a screen slides this object up
    /// until that child is where the first one started, over tweenTime seconds. In the lobby
    /// screen 0 is the open list and screen 1 the list swiped away.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class VerticalSwipe : MonoBehaviour {
        [SerializeField]
        private float tweenTime = 0.25f;

        private RectTransform _rectTransform;
        private Vector2 _firstScreenPosition;
        private int _currentScreen;

        private bool _isTweening;
        private float _tweenElapsed;
        private Vector2 _tweenFrom;
        private Vector2 _tweenTo;

        /// <summary>
        /// The screen last gone to, which may still be sliding into place.
        /// </summary>
        public int CurrentScreen {
            get { return _currentScreen; }
        }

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
            Vector2 target = _firstScreenPosition + new Vector2(0f, _currentScreen * screenHeight());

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

        /// <summary>
        /// Runs once, on Awake or on the first call if that comes before: remembers where the first
        /// screen is shown and stacks the child screens one below the other.
        /// </summary>
        private void initIfNeeded() {
            if (_rectTransform != null) {
                return;
            }

            _rectTransform = GetComponent<RectTransform>();
            _firstScreenPosition = _rectTransform.anchoredPosition;

            float height = screenHeight();
            for (int i = 0; i < transform.childCount; i++) {
                RectTransform screen = transform.GetChild(i) as RectTransform;
                if (screen != null) {
                    screen.anchoredPosition = new Vector2(screen.anchoredPosition.x, -i * height);
                }
            }
        }

        private float screenHeight() {
            return _rectTransform.rect.height;
        }
    }
}
