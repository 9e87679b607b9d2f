using UnityEngine;

namespace LastLie.Utilities
{
    /// <summary>
    /// Categorised logging so Unity's Console can be filtered by `[QA]`, and a category per subsystem
    /// so a failure report can point straight at one class.
    /// </summary>
    public static class QaLog
    {
        public static void Info(string category, string message) => Debug.Log($"[QA] {category} | {message}");
        public static void Warn(string category, string message) => Debug.LogWarning($"[QA] {category} | {message}");
        /// <summary>
        /// REJECT goes through Log rather than Warn, so rejected input does not raise console
        /// warnings.
        /// </summary>
        public static void Rejected(string category, string message) => Debug.Log($"[QA] REJECT {category} | {message}");
    }
}
