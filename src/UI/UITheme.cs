/*
 * Holds the shared palette as static readonly colors, plus two helpers. WithAlpha is an extension
 * method that returns a copy of a color with a new alpha. Hex returns a color's RGB part as a
 * six-digit HTML hex string without alpha or a leading '#'.
 */
using UnityEngine;

namespace LastLie.UI
{
    /// <summary>Palette + sizing tokens. Screens pull everything from here so the look stays coherent.</summary>
    public static class UITheme
    {
        public static readonly Color Backdrop = new(0.015f, 0.025f, 0.045f, 0.84f);
        public static readonly Color Panel = new(0.055f, 0.075f, 0.110f, 0.95f);
        public static readonly Color PanelLight = new(0.100f, 0.130f, 0.180f, 0.97f);
        public static readonly Color PanelGlass = new(0.050f, 0.070f, 0.100f, 0.74f);
        public static readonly Color Field = new(0.030f, 0.040f, 0.065f, 1f);
        /// <summary>
        /// Stroke and StrokeStrong share one hue and differ only in alpha.
        /// </summary>
        public static readonly Color Stroke = new(0.4f, 0.65f, 1f, 0.16f);
        public static readonly Color StrokeStrong = new(0.4f, 0.65f, 1f, 0.45f);

        /// <summary>
        /// The three-argument constructor leaves alpha at 1.
        /// </summary>
        public static readonly Color Text = new(0.93f, 0.96f, 0.97f);
        public static readonly Color TextDim = new(0.600f, 0.670f, 0.740f);
        public static readonly Color TextFaint = new(0.380f, 0.440f, 0.520f);

        public static readonly Color Accent = new(0.33f, 0.64f, 1f);
        public static readonly Color AccentDark = new(0.100f, 0.250f, 0.550f);

        public static readonly Color Liar = new(1.00f, 0.24f, 0.28f);
        public static readonly Color Success = new(0.40f, 0.92f, 0.55f);
        public static readonly Color Warning = new(1.00f, 0.74f, 0.28f);
        /// <summary>
        /// Usable as UITheme.Accent.WithAlpha(0.5f), because a static class may declare extension
        /// methods.
        /// </summary>
        public static Color WithAlpha(this Color c, float a) => new(c.r, c.g, c.b, a);
        public static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);
    }
}
