using System;
using UnityEngine;
using Unity.Netcode;

namespace LastLie.Utilities
{
    /// <summary>
    /// Timing built on the network library's own server clock rather than reinventing one.
    /// Deadlines are absolute server times, and every client computes its remaining seconds
    /// from them, so timers stay consistent across clients.
    /// </summary>
    public static class NetClock
    {
        /// <summary>Current server time in seconds, or 0 when networking is not running.</summary>
        public static double Now
        {
            get
            {
                var nm = NetworkManager.Singleton;
                // When networking is off this returns 0, so Remaining returns the whole deadline
                // or 0 for an unset one.
                if (nm == null || !nm.IsListening) return 0;
                return nm.ServerTime.Time;
            }
        }

        public static float Remaining(double deadline)
        {
            // A deadline of zero or less means no timer, and the result is clamped so it never
            // goes negative.
            if (deadline <= 0) return 0f;
            return (float)Math.Max(0, deadline - Now);
        }
    }
}
