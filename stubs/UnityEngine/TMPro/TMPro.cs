// Stand-in for the TextMesh Pro package (TMPro): texts keep their values and draw nothing; the input field and
// the dropdown keep their values and fire their events as the package does (a dropdown value of -1 gives 0).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, MidlineLeft = 4097, Midline = 4098, CaplineLeft = 8193, Capline = 8194
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_FontAsset : ScriptableObject { }
    public class TMP_SpriteAsset : ScriptableObject { }

    public class TMP_Text : MaskableGraphic
    {
        string textValue = "";

        public virtual string text { get => textValue; set => textValue = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        /// <summary>
        /// This is a rough guess of half the font size per character, so 10 characters at size 36
        /// give 180. The package measures the glyphs, and neither style, margin nor line spacing
        /// counts here.
        /// </summary>
        public float preferredWidth => textValue.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize * (1 + textValue.Count(ch => ch == '\n'));

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void ForceMeshUpdate() { }
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) { }
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        /// <summary>
        /// The height here is one line whatever newlines the string has, unlike preferredHeight
        /// above.
        /// </summary>
        public Vector2 GetPreferredValues(string value) => new Vector2(value.Length * fontSize * 0.5f, fontSize);

        // The package's {0:2} style: the argument with that many decimals.
        static string Format(string source, params float[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                int at = source.IndexOf("{" + i);
                if (at < 0) continue;
                int end = source.IndexOf('}', at);
                string spec = source.Substring(at + 1, end - at - 1);
                int decimals = spec.Contains(':') && int.TryParse(spec.Split(':')[1], out int d) ? d : 0;
                source = source.Substring(0, at) + args[i].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture) + source.Substring(end + 1);
            }
            return source;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public Renderer renderer => GetComponent<MeshRenderer>();
    }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public bool richText { get; set; } = true;
        public int caretPosition { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        // The text is cut to the character limit; a change fires onValueChanged.
        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            // The text component gets the raw text whatever contentType says, so a Password field
            // shows its characters here, where the package shows asterisks.
            if (textComponent != null) textComponent.text = value;
            caretPosition = value.Length;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        public void ActivateInputField() { isFocused = true; onSelect.Invoke(m_Text); }

        public void DeactivateInputField() => DeactivateInputField(false);

        public void DeactivateInputField(bool clearSelection)
        {
            if (!isFocused) return;
            isFocused = false;
            onDeselect.Invoke(m_Text);
        }

        public override void Select() { base.Select(); ActivateInputField(); }
        public void ForceLabelUpdate() { }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            onSubmit.Invoke(m_Text);
            onEndEdit.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] int m_Value;
        List<OptionData> optionsValue = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public RectTransform template { get; set; }
        public bool IsExpanded { get; private set; }

        public List<OptionData> options
        {
            get => optionsValue;
            set { optionsValue = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        // The value is clamped to the options (so -1 gives 0); a change fires onValueChanged.
        void Set(int input, bool sendCallback)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, optionsValue.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < optionsValue.Count ? optionsValue[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<OptionData> list) { optionsValue.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) { optionsValue.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> list) { optionsValue.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { optionsValue.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// This only marks the dropdown open. No option list is built from the template and nothing
        /// can be picked through it, unlike the package.
        /// </summary>
        public void Show() => IsExpanded = true;
        public void Hide() => IsExpanded = false;
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }
}
