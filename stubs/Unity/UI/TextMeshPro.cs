// Stand-in for TextMesh Pro (TMPro): text components that keep their text and settings, an input
// field driven from code, font assets that load nothing, and a deterministic size estimate in place
// of real text layout. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public interface ITextPreprocessor
    {
        string PreprocessText(string text);
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512,
    }

    /// <summary>Unity's values: a horizontal flag (1 left, 2 centre, 4 right) and a vertical one.</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");

        /// <summary>The raw text as set; a textPreprocessor would only change what is drawn.</summary>
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public ITextPreprocessor textPreprocessor { get; set; }

        public float alpha
        {
            get => color.a;
            set { var c = color; color = new Color(c.r, c.g, c.b, value); }
        }

        /// <summary>
        /// A fixed-width estimate: each visible character (rich-text tags skipped) is 0.55 × fontSize
        /// wide and each line 1.2 × fontSize high; with wrapping on, lines wider than width wrap.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string shown = text ?? "";
            if (richText) shown = Tags.Replace(shown, "");
            bool wrap = textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;
            float widest = 0f;
            int lines = 0;
            foreach (string line in shown.Split('\n'))
            {
                float w = line.Length * fontSize * 0.55f;
                int n = 1;
                if (wrap && width > 0f && w > width)
                {
                    n = (int)Math.Ceiling(w / width);
                    w = width;
                }
                widest = Math.Max(widest, w);
                lines += n;
            }
            return new Vector2(widest, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>The world-space text component (name tags, map labels).</summary>
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";
        private bool _focused;

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public RectTransform textViewport { get; set; }
        public int characterLimit { get; set; }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>True from ActivateInputField until deselect or disable.</summary>
        public bool isFocused => _focused;

        /// <summary>
        /// Cut to characterLimit (0 = none), shown on textComponent, placeholder shown only while
        /// empty; onValueChanged when the text really changed.
        /// </summary>
        public string text
        {
            get => _text;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (textComponent != null) textComponent.text = v;
                if (placeholder != null) placeholder.enabled = v.Length == 0;
                if (v == _text) return;
                _text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>Focuses the field at once (Unity waits a frame) if it is active and interactable.</summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) _focused = true;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            _focused = false;
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            _focused = false;
            base.OnDisable();
        }
    }

    /// <summary>A font by name only: no glyphs are loaded, as nothing is drawn.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public static TMP_FontAsset CreateFontAsset(string familyName, string styleName, int pointSize = 90)
        {
            var asset = ScriptableObject.CreateInstance<TMP_FontAsset>();
            asset.name = familyName + " " + styleName;
            return asset;
        }
    }

    public class TMP_Settings
    {
        public static List<TMP_FontAsset> fallbackFontAssets { get; set; } = new List<TMP_FontAsset>();
    }
}
