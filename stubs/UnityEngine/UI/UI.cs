// Stand-in for the engine's UnityEngine.UI: graphics keep their values and draw nothing; controls keep their
// values and fire their events as the engine does (setting Toggle.isOn, Slider.value, Dropdown.value, clamped,
// or an input field's text); a button's click runs its onClick.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class CanvasRenderer : Component
    {
        float alpha = 1f;
        public Color color { get; set; } = Color.white;
        public void SetColor(Color value) => color = value;
        public Color GetColor() => color;
    }

    /// <summary>
    /// IsInteractable here also needs the object active and enabled, and ignores any CanvasGroup.
    /// Unity's Selectable.IsInteractable checks only its own flag and the CanvasGroups, and leaves
    /// the active check to its callers.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public virtual Texture mainTexture => null;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        Sprite spriteValue;
        float fill = 1f;

        public Sprite sprite { get => spriteValue; set => spriteValue = value; }
        public Type type { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public override Texture mainTexture => spriteValue != null ? spriteValue.texture : null;

        /// <summary>
        /// The sprite's rect size is copied unscaled, and the anchors are left alone. Unity divides
        /// by the image's pixels-per-unit ratio and sets anchorMax to anchorMin before setting the
        /// size.
        /// </summary>
        public override void SetNativeSize()
        {
            if (spriteValue != null) rectTransform.sizeDelta = spriteValue.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture;

        public override void SetNativeSize()
        {
            if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Text : MaskableGraphic
    {
        string textValue = "";
        public virtual string text { get => textValue; set => textValue = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
        /// <summary>
        /// These are a fixed estimate, not a measurement with the font as in Unity. For "ab\ncd" at
        /// size 14, the width is 5 × 14 × 0.5 = 35 and the height is 14 × (1 + 1) = 28.
        /// </summary>
        public float preferredWidth => textValue.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize * (1 + textValue.Count(ch => ch == '\n'));
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, selectedColor = Color.white, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public virtual bool IsInteractable() => interactable && isActiveAndEnabled;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// The pointer and selection handlers do nothing. Unity's Selectable selects the object on
        /// a left-button pointer down and runs its colour or sprite transitions here.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // A click runs onClick when the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();

        void Press()
        {
            if (IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;

        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue?.UnregisterToggle(this);
                groupValue = value;
                groupValue?.RegisterToggle(this);
                if (m_IsOn) groupValue?.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            if (!value && groupValue != null && !groupValue.allowSwitchOff && groupValue.OnlyOn(this)) return;
            m_IsOn = value;
            if (value) groupValue?.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        // A click flips the toggle.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) isOn = !isOn;
        }

        public virtual void OnSubmit(BaseEventData eventData) => OnPointerClick(null);
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        internal void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
        internal bool OnlyOn(Toggle toggle) => toggles.Count(t => t.isOn) == 1 && toggle.isOn;

        public void NotifyToggleOn(Toggle toggle) => NotifyToggleOn(toggle, true);

        // Turning one toggle on turns the others off.
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle t in toggles.ToArray())
            {
                if (t == toggle || !t.isOn) continue;
                bool allow = allowSwitchOff;
                allowSwitchOff = true;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
                allowSwitchOff = allow;
            }
        }

        public void SetAllTogglesOff() => SetAllTogglesOff(true);

        public void SetAllTogglesOff(bool sendCallback)
        {
            bool allow = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in toggles.ToArray())
            {
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = allow;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;

        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        // The value is clamped to the range (and rounded for whole numbers); a change fires onValueChanged.
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Dragging leaves the value unchanged. Unity's Slider moves the value to follow the
        /// pointer.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float valueField;

        public ScrollEvent onValueChanged = new ScrollEvent();
        public float size { get; set; } = 0.2f;
        public Direction direction { get; set; }
        public RectTransform handleRect { get; set; }

        public float value
        {
            get => valueField;
            set
            {
                float v = Mathf.Clamp01(value);
                if (valueField == v) return;
                valueField = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(float input) => valueField = Mathf.Clamp01(input);
    }

    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        Vector2 position = new Vector2(0, 1);

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }

        /// <summary>
        /// The position is only a stored value clamped to 0..1, and it starts at (0, 1). Setting it
        /// fires onValueChanged at once. Unity derives it from the content and viewport bounds,
        /// moves the content when it is set, and never clamps it.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get => position;
            set
            {
                Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == position) return;
                position = v;
                onValueChanged.Invoke(v);
            }
        }

        public float verticalNormalizedPosition { get => position.y; set => normalizedPosition = new Vector2(position.x, value); }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Drags and scroll-wheel input leave the position and velocity unchanged. Unity's
        /// ScrollRect moves the content in response to them.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        // A change of the text fires onValueChanged.
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; } = new List<OptionData>();

        // The value is clamped to the options; a change fires onValueChanged.
        public int value
        {
            get => m_Value;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> list) => options.AddRange(list.Select(s => new OptionData(s)));
        public void ClearOptions() { options.Clear(); m_Value = 0; }
    }
}

namespace UnityEngine
{
    // There is no on-screen keyboard: it is never shown and covers nothing.
    public class TouchScreenKeyboard
    {
        public static bool visible => false;
        public static Rect area => new Rect(0, 0, 0, 0);
    }
}
