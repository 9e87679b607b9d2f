// Stand-in for UnityEngine's Screen, Resolution, Display, FullScreenMode, QualitySettings,
// ScreenCapture and Gizmos: a fixed 1920x1080 display that keeps what it is told; no window.
using System;
using System.IO;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows in width and height at once here, while Unity applies a
            // resolution change only after the current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        static int _level = 2;

        public static string[] names => new[] { "Performant", "Balanced", "High Fidelity" };
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) =>
            _level = Math.Clamp(index, 0, names.Length - 1);
    }

    public static class ScreenCapture
    {
        /// <summary>A blank 1x1 PNG, as nothing is drawn.</summary>
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGD4DwABBAEAX+XDSwAAAABJRU5ErkJggg==");

        public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename, BlankPng);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>Gizmos are editor drawing; nothing happens here.</summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
