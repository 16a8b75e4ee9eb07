// Stand-in for TextMeshPro (assembly Unity.TextMeshPro): a text label and a one-line input field
// with the members that the plug-in sets by name. Nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center,
        Left
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public enum FontStyles
    {
        Normal,
        Italic
    }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public bool raycastTarget { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TMP_FontAsset font { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public FontStyles fontStyle { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        private string _text = string.Empty;

        public enum LineType
        {
            SingleLine,
            MultiLineNewline
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public Color caretColor { get; set; }
        public Color selectionColor { get; set; }
        public Graphic targetGraphic { get; set; }
        public TMP_FontAsset fontAsset { get; set; }
        public float pointSize { get; set; }
        public LineType lineType { get; set; } = LineType.MultiLineNewline;
        public OnChangeEvent onValueChanged { get; private set; } = new OnChangeEvent();
        public bool isFocused { get; private set; }

        /// <summary>
        /// Setting the text, as typing does, cuts it to characterLimit and fires onValueChanged
        /// when it changed.
        /// </summary>
        public string text
        {
            get { return _text; }
            set { if (Store(value)) onValueChanged.Invoke(_text); }
        }

        public void SetTextWithoutNotify(string value)
        {
            Store(value);
        }

        public void ActivateInputField()
        {
            // Focus takes effect at once here; in TextMeshPro the field activates on a later
            // update.
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            isFocused = false;
        }

        private bool Store(string value)
        {
            value = value ?? string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == _text) return false;
            _text = value;
            if (textComponent != null) textComponent.text = value;
            return true;
        }
    }
}
