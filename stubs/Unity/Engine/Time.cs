// Stand-in for UnityEngine.Time: frame times advanced by the PlayerLoopRunner from a real clock.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>Unity's default maximumDeltaTime: a long stall counts as a third of a second of game time.</summary>
        const float MaximumDeltaTime = 1f / 3f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = now - unscaledTime;
            unscaledTime = now;
            deltaTime = Math.Min(unscaledDeltaTime, MaximumDeltaTime);
            time += deltaTime;
            frameCount++;
        }
    }
}
