using UnityEngine;

namespace LastLie.Utilities
{
    /// <summary>
    /// Deterministic slot colours. The same slot shows the same colour on every screen.
    /// </summary>
    public static class PlayerColors
    {
        /// <summary>
        /// The order must match Names, because both arrays are indexed by the same slot.
        /// </summary>
        public static readonly Color[] Palette =
        {
            new Color(0.93f, 0.27f, 0.32f), // red
            new Color(0.20f, 0.55f, 0.98f), // blue
            new Color(0.24f, 0.82f, 0.45f), // green
            new Color(0.99f, 0.80f, 0.20f), // yellow
            new Color(0.68f, 0.38f, 0.98f), // purple
            new Color(1.00f, 0.55f, 0.18f), // orange
            new Color(0.22f, 0.88f, 0.88f), // cyan
            new Color(0.98f, 0.45f, 0.78f), // pink
        };

        public static readonly string[] Names =
        {
            "Red", "Blue", "Green", "Yellow", "Purple", "Orange", "Cyan", "Pink"
        };

        public static Color Get(int index)
        {
            // Abs and modulo wrap any index into range, so 9 maps to blue and -1 maps to blue.
            return Palette[Mathf.Abs(index) % Palette.Length];
        }

        public static string Hex(int index)
        {
            // The result is six hex digits with no leading '#'.
            return ColorUtility.ToHtmlStringRGB(Get(index));
        }
    }
}
