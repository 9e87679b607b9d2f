using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
    /// <summary>A flat progress bar: dark track + a colored fill whose width follows the value.</summary>
    public class UIBar : MonoBehaviour
    {
        public RectTransform fill;
        public Image fillImage;

        /// <summary>
        /// Starts at -1, outside the clamped 0..1 range, so the first Set always writes the anchor
        /// even for 0.
        /// </summary>
        float _value = -1f;

        public void Set(float value01)
        {
            value01 = Mathf.Clamp01(value01);
            // Skips the RectTransform write when the value has not changed.
            if (Mathf.Approximately(value01, _value)) return;
            _value = value01;
            // Width follows anchorMax.x, so the fill is assumed to anchor from x = 0 with zero
            // offsets; 0.25 fills a quarter of the track.
            fill.anchorMax = new Vector2(value01, 1f);
        }
    }
}
