using LastLie.Art;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
    /// <summary>A flattened, readable rendering of a looped cosmetic set: a tinted circle with a hair
    /// silhouette, optional hat, eyes, an optional glasses pair, and a mouth.</summary>
    public class UIAvatar : MonoBehaviour
    {
        /// <summary>
        /// All layers are plain child Images; draw order is sibling order, so later children in
        /// Create paint over earlier ones.
        /// </summary>
        Image _ring, _bg, _face, _hair, _hat, _eyeL, _eyeR, _mouth, _glassesL, _glassesR, _ghost;

        public static UIAvatar Create(Transform parent, float size)
        {
            RectTransform rt = UIFactory.Rect(parent, "Avatar");
            rt.sizeDelta = new Vector2(size, size);
            UIFactory.Layout(rt, size, size, -1f, -1f);
            UIAvatar a = rt.gameObject.AddComponent<UIAvatar>();
            float s = size;
            // Creation order sets stacking: ring, background, hair, face, hat, eyes, glasses,
            // mouth, then the ghost overlay on top of everything.
            a._ring = Circle(rt, "Ring", Vector2.zero, s, Color.white);
            a._bg = Circle(rt, "Bg", Vector2.zero, s * 0.88f, UITheme.Field);
            a._hair = Circle(rt, "Hair", new Vector2(0f, s * 0.06f), s * 0.60f, Color.black);
            a._face = Circle(rt, "Face", new Vector2(0f, -s * 0.02f), s * 0.52f, Color.white);
            a._hat = Circle(rt, "Hat", new Vector2(0f, s * 0.20f), s * 0.60f, Color.white);
            // Vertical fill from the top keeps only the upper 45% of the circle, so a 100-unit
            // avatar shows a 60-unit hat cut to its top 27 units.
            a._hat.type = Image.Type.Filled;                    // hat shows as a top crescent
            a._hat.fillMethod = Image.FillMethod.Vertical;
            a._hat.fillOrigin = 1;
            a._hat.fillAmount = 0.45f;
            a._eyeL = Circle(rt, "EyeL", new Vector2(-s * 0.09f, 0f), s * 0.07f, new Color(0.06f, 0.07f, 0.10f));
            a._eyeR = Circle(rt, "EyeR", new Vector2(s * 0.09f, 0f), s * 0.07f, new Color(0.06f, 0.07f, 0.10f));
            a._glassesL = Circle(rt, "GlassL", new Vector2(-s * 0.09f, 0f), s * 0.13f, new Color(0.20f, 0.22f, 0.26f, 0.9f));
            a._glassesR = Circle(rt, "GlassR", new Vector2(s * 0.09f, 0f), s * 0.13f, new Color(0.20f, 0.22f, 0.26f, 0.9f));
            // Moving each lens to its eye's index puts the lens just under that eye, so the dark
            // pupil still draws on top of the tinted glass.
            a._glassesL.transform.SetSiblingIndex(a._eyeL.transform.GetSiblingIndex());
            a._glassesR.transform.SetSiblingIndex(a._eyeR.transform.GetSiblingIndex());
            a._mouth = UIFactory.Panel(rt, "Mouth", new Color(0.12f, 0.08f, 0.10f), UIFactory.RoundedSmall, 3f);
            a._mouth.rectTransform.sizeDelta = new Vector2(s * 0.12f, s * 0.035f);
            a._mouth.rectTransform.anchoredPosition = new Vector2(0f, -s * 0.13f);
            a._mouth.raycastTarget = false;
            // Ghost covers the full size at 60% alpha; Set toggles it to dim the whole portrait.
            a._ghost = Circle(rt, "Ghost", Vector2.zero, s, new Color(0.02f, 0.03f, 0.05f, 0.60f));
            return a;
        }

        static Image Circle(Transform parent, string name, Vector2 pos, float size, Color c)
        {
            Image i = UIFactory.Panel(parent, name, c, UIFactory.Circle, 1f);
            i.type = Image.Type.Simple;
            i.raycastTarget = false;
            i.rectTransform.sizeDelta = new Vector2(size, size);
            i.rectTransform.anchoredPosition = pos;
            return i;
        }

        /// <summary>Applies a cosmetic set + the fixed player color to the ring, face, hair, hat and glasses.</summary>
        public void Set(Appearance look, int colorIndex, bool dim = false)
        {
            // Sanitized is applied first so the Tone and Hat values below are used as array
            // indices.
            look = look.Sanitized();
            var tone = CosmeticCatalog.ToneColors[(int)look.Tone];
            // Ring carries the player colour; face and hair come from the tone pair, skin for the
            // face and the under-tone for hair.
            _ring.color = Utilities.PlayerColors.Get(colorIndex);
            _face.color = tone.skin;
            _hair.color = tone.under;
            // Hair style silhouette: some styles enlarge the dark background behind the face.
            _hair.rectTransform.localScale = look.Hair == 3
                ? new Vector3(1.08f, 1.15f, 1f)
                : look.Hair == 1 ? new Vector3(1.05f, 1.05f, 1f) : Vector3.one;
            bool hatOn = look.Hat != 0;
            _hat.gameObject.SetActive(hatOn);
            // Hat style 3 reuses the hair colour instead of a catalogue colour; style 0 means no
            // hat.
            if (hatOn) _hat.color = look.Hat == 3 ? tone.under : CosmeticCatalog.HatColors[(int)look.Hat];
            bool gl = look.Accessory == 1;
            _glassesL.gameObject.SetActive(gl);
            _glassesR.gameObject.SetActive(gl);
            _ghost.gameObject.SetActive(dim);
        }
    }
}
