using System;
using LastLie.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
    /// <summary>
    /// Builds the uGUI pieces every screen is made of, in code: rects, panels, lists, text, buttons
    /// and inputs. Colours and sizes come from <see cref="UITheme"/>; callers only place and size.
    /// </summary>
    public static class UIFactory
    {
        /// <summary>
        /// Sprites for rounded panels and for discs. Both are a plain white square: corners and
        /// circles are not drawn.
        /// </summary>
        public static readonly Sprite RoundedSmall = WhiteSprite(), Circle = WhiteSprite();

        static Sprite WhiteSprite() =>
            Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));

        /// <summary>An empty named RectTransform under parent.</summary>
        public static RectTransform Rect(Transform parent, string name)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>Fills the parent, less the given insets.</summary>
        public static RectTransform Stretch(RectTransform rt, float left = 0f, float top = 0f, float right = 0f, float bottom = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
            return rt;
        }

        /// <summary>Anchors, position and size in one call.</summary>
        public static RectTransform Place(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size)
        {
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
            return rt;
        }

        /// <summary>A full-size tint behind a screen; it also catches clicks meant for what lies below.</summary>
        public static Image Backdrop(Transform parent, Color color)
        {
            var img = Stretch(Rect(parent, "Backdrop")).gameObject.AddComponent<Image>();
            img.color = color;
            return img;
        }

        /// <summary>
        /// A coloured Image. With a sprite it is drawn sliced; borderWidth scales how wide the
        /// sprite's corners are drawn (1 = as made).
        /// </summary>
        public static Image Panel(Transform parent, string name, Color color, Sprite radius = null, float borderWidth = 1f)
        {
            var img = Rect(parent, name).gameObject.AddComponent<Image>();
            img.color = color;
            if (radius != null)
            {
                img.sprite = radius;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 1f / borderWidth;
            }
            return img;
        }

        /// <summary>A rounded panel; an accent colour, if given, shows as a shadow under it.</summary>
        public static Image Card(Transform parent, string name, Color color, float borderWidth, Color? accent = null)
        {
            var img = Panel(parent, name, color, RoundedSmall, borderWidth);
            if (accent.HasValue)
            {
                var shadow = img.gameObject.AddComponent<Shadow>();
                shadow.effectColor = accent.Value;
                shadow.effectDistance = new Vector2(0f, -4f);
            }
            return img;
        }

        /// <summary>Stacks children top to bottom, full width, each at its preferred height.</summary>
        public static VerticalLayoutGroup VList(Component target, float spacing = 0f, int padding = 0, TextAnchor align = TextAnchor.UpperLeft)
        {
            var g = Group<VerticalLayoutGroup>(target, spacing, padding, align);
            g.childForceExpandWidth = true;
            return g;
        }

        /// <summary>Lines children up left to right, each at its preferred size.</summary>
        public static HorizontalLayoutGroup HList(Component target, float spacing = 0f, int padding = 0, TextAnchor align = TextAnchor.MiddleLeft)
            => Group<HorizontalLayoutGroup>(target, spacing, padding, align);

        static T Group<T>(Component target, float spacing, int padding, TextAnchor align) where T : HorizontalOrVerticalLayoutGroup
        {
            var g = target.gameObject.AddComponent<T>();
            g.spacing = spacing;
            g.padding = new RectOffset(padding, padding, padding, padding);
            g.childAlignment = align;
            g.childControlWidth = true;
            g.childControlHeight = true;
            g.childForceExpandWidth = false;
            g.childForceExpandHeight = false;
            return g;
        }

        /// <summary>A horizontal row of the given height inside a list.</summary>
        public static RectTransform Row(Transform parent, float height, float spacing)
        {
            var rt = Rect(parent, "Row");
            HList(rt, spacing);
            Layout(rt, preferredH: height);
            return rt;
        }

        /// <summary>A line of TMP text; it never catches clicks.</summary>
        public static TextMeshProUGUI Text(Transform parent, string text, float size, Color color,
            TextAlignmentOptions align = TextAlignmentOptions.MidlineLeft, FontStyles style = FontStyles.Normal)
        {
            var t = Rect(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.fontStyle = style;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>
        /// A themed button with a centred label (see <see cref="SetLabel"/>); clicks play the click
        /// sound, then run onClick. Ghost is a transparent button with a thin stroke.
        /// </summary>
        public static Button Button(Transform parent, string label, Action onClick, ButtonStyle style = ButtonStyle.Primary, float height = 48f)
        {
            Color fill = style switch
            {
                ButtonStyle.Primary => UITheme.Accent,
                ButtonStyle.Danger => UITheme.Liar,
                ButtonStyle.Ghost => Color.clear,
                _ => UITheme.PanelLight,
            };
            var img = Panel(parent, "Button", fill, RoundedSmall);
            if (style == ButtonStyle.Ghost)
            {
                var outline = img.gameObject.AddComponent<Outline>();
                outline.effectColor = UITheme.Stroke;
                outline.effectDistance = new Vector2(1f, -1f);
            }
            var b = img.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            b.onClick.AddListener(() =>
            {
                AudioManager.Play(Sfx.Click);
                onClick?.Invoke();
            });
            img.gameObject.AddComponent<UIButtonFx>();
            Stretch(Text(img.transform, label, Mathf.Min(22f, height * 0.45f),
                style == ButtonStyle.Ghost ? UITheme.TextDim : UITheme.Text,
                TextAlignmentOptions.Center, FontStyles.Bold).rectTransform);
            Layout(b, preferredH: height);
            return b;
        }

        /// <summary>Changes the label of a button made here.</summary>
        public static void SetLabel(Button button, string label) =>
            button.GetComponentInChildren<TextMeshProUGUI>(true).text = label;

        /// <summary>A one-line input field; its placeholder is a TextMeshProUGUI.</summary>
        public static TMP_InputField Input(Transform parent, string placeholder, string text, int characterLimit, float height)
        {
            var img = Panel(parent, "Input", UITheme.Field, RoundedSmall);
            var area = Stretch(Rect(img.transform, "Text Area"), 12f, 4f, 12f, 4f);
            area.gameObject.AddComponent<RectMask2D>();
            float size = Mathf.Min(22f, height * 0.45f);
            var field = img.gameObject.AddComponent<TMP_InputField>();
            field.targetGraphic = img;
            field.textViewport = area;
            var hint = Text(area, placeholder, size, UITheme.TextFaint);
            var line = Text(area, "", size, UITheme.Text);
            Stretch(hint.rectTransform);
            Stretch(line.rectTransform);
            field.placeholder = hint;
            field.textComponent = line;
            field.characterLimit = characterLimit;
            field.text = text;
            Layout(field, preferredH: height);
            return field;
        }

        /// <summary>
        /// A vertical scroll view; returns the content, a list that grows with its children.
        /// </summary>
        public static RectTransform ScrollList(Transform parent, out ScrollRect scroll, float spacing)
        {
            var view = Rect(parent, "Scroll");
            view.gameObject.AddComponent<RectMask2D>();
            scroll = view.gameObject.AddComponent<ScrollRect>();
            var content = Rect(view, "Content");
            // Pinned to the top edge, full width; the fitter sets its height.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 1f);
            content.sizeDelta = Vector2.zero;
            VList(content, spacing);
            FitVertical(content);
            scroll.viewport = view;
            scroll.content = content;
            scroll.horizontal = false;
            return content;
        }

        /// <summary>A horizontal slider from min to max starting at value; onChange gets each new value.</summary>
        public static Slider Slider(Transform parent, float min, float max, float value, Action<float> onChange)
        {
            var rt = Rect(parent, "Slider");
            Stretch(Panel(rt, "Track", UITheme.Field, RoundedSmall).rectTransform, 0f, 10f, 0f, 10f);
            var fill = Panel(rt, "Fill", UITheme.Accent, RoundedSmall);
            Stretch(fill.rectTransform, 0f, 10f, 0f, 10f);
            var handle = Panel(rt, "Handle", UITheme.Text, Circle);
            handle.rectTransform.sizeDelta = new Vector2(22f, 0f);
            var s = rt.gameObject.AddComponent<Slider>();
            s.fillRect = fill.rectTransform;
            s.handleRect = handle.rectTransform;
            s.targetGraphic = handle;
            s.minValue = min;
            s.maxValue = max;
            // The start value is set before listening, so building does not report a change.
            s.value = value;
            s.onValueChanged.AddListener(v => onChange(v));
            return s;
        }

        /// <summary>
        /// Destroys every child at once, so a list rebuilt in the same frame counts only its new
        /// children.
        /// </summary>
        public static void Clear(Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(t.GetChild(i).gameObject);
        }

        /// <summary>Makes the height follow the content's preferred height.</summary>
        public static ContentSizeFitter FitVertical(Component target)
        {
            var fitter = target.gameObject.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            return fitter;
        }

        /// <summary>
        /// Sets the sizes a layout group reads, on the target's LayoutElement (added if missing).
        /// −1 leaves a value as it is.
        /// </summary>
        public static LayoutElement Layout(Component target, float preferredW = -1f, float preferredH = -1f,
            float flexibleW = -1f, float flexibleH = -1f, float minW = -1f, float minH = -1f)
        {
            if (!target.TryGetComponent(out LayoutElement le)) le = target.gameObject.AddComponent<LayoutElement>();
            if (preferredW >= 0f) le.preferredWidth = preferredW;
            if (preferredH >= 0f) le.preferredHeight = preferredH;
            if (flexibleW >= 0f) le.flexibleWidth = flexibleW;
            if (flexibleH >= 0f) le.flexibleHeight = flexibleH;
            if (minW >= 0f) le.minWidth = minW;
            if (minH >= 0f) le.minHeight = minH;
            return le;
        }
    }
}
