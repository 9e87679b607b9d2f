// Stand-in for UnityEngine.Application: a player that is always playing, never the editor; batch mode
// comes from "-batchmode" on the command line; Quit() ends the frame loop.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        internal static Assembly _game;
        internal static bool _quitRequested;

        public static bool isBatchMode { get; } =
            Array.Exists(Environment.GetCommandLineArgs(), a => string.Equals(a, "-batchmode", StringComparison.OrdinalIgnoreCase));

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool runInBackground { get; set; }

        /// <summary>-1 (Unity's default) lets PlayerLoopRunner.Run pace at 60 frames per second.</summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The game assembly's informational version (without a "+commit" suffix), else "1.0".</summary>
        public static string version
        {
            get
            {
                string v = (_game ?? Assembly.GetEntryAssembly())?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(v) ? "1.0" : v.Split('+')[0];
            }
        }

        /// <summary>The folder the program runs from (Unity: the player's data folder).</summary>
        public static string dataPath => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        public static void Quit() => _quitRequested = true;
    }
}
