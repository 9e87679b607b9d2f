using System.Collections.Generic;
using LastLie.Tasks;
using UnityEngine;

namespace LastLie.Interaction
{
    /// <summary>
    /// What the local player can currently act on. Anything the local player
    /// might use (task stations, the mystery package, ...) registers itself,
    /// and the resolver picks the nearest available one within reach for the
    /// interaction button.
    /// </summary>
    public static class InteractableRegistry
    {
        static readonly List<IInteractable> _all = new List<IInteractable>();
        public static IReadOnlyList<IInteractable> All => _all;

        /// <summary>
        /// A duplicate Register is ignored, so enabling twice adds one entry.
        /// </summary>
        public static void Register(IInteractable i) { if (!_all.Contains(i)) _all.Add(i); }
        public static void Unregister(IInteractable i) => _all.Remove(i);

        /// <summary>The available interactable nearest the player, within reach.</summary>
        public static IInteractable FindBest(Vector3 from, float range)
        {
            IInteractable best = null;
            // Starting at range means anything farther is never chosen; with nothing in reach the
            // result is null.
            float bestDistance = range;
            foreach (var i in _all)
            {
                if (!i.IsAvailable) continue;
                var p = i.Position;
                // Distance is measured on the ground plane only; height differences are ignored.
                float d = Vector2.Distance(new Vector2(from.x, from.z), new Vector2(p.x, p.z));
                // With "<=", a later entry at an equal distance wins the tie.
                if (d <= bestDistance) { best = i; bestDistance = d; }
            }
            return best;
        }
    }

    // ---- Server-side hold validation -----------------------------------------------------
    // Holds begun on the server record when they started so completion time can be checked.
    public class HoldTracker
    {
        readonly Dictionary<ulong, (string key, double began)> _begins
            = new Dictionary<ulong, (string, double)>();

        public void Begin(ulong clientId, string key, double now)
        {
            // A new Begin overwrites any earlier one for the same client, so each client has one
            // hold in flight.
            _begins[clientId] = (key, now);
        }

        /// <summary>
        /// A completion is acceptable if it follows a recorded Begin for the
        /// same target and enough time has passed (80% of the requirement
        /// less 0.2 s, tolerating network delay on the low side).
        /// </summary>
        public bool Validate(ulong clientId, string key, float requiredSeconds, double now)
        {
            // The Begin is consumed on a successful lookup, so one Begin allows at most one
            // completion, pass or fail.
            if (!_begins.TryGetValue(clientId, out var b) || b.key != key) return false;
            _begins.Remove(clientId);
            // For a 3 second hold, 3 × 0.8 − 0.2 = 2.2 seconds must pass; holds of 0.25 s or less
            // always pass.
            return (now - b.began) >= requiredSeconds * 0.8 - 0.2;
        }

        public void Clear() => _begins.Clear();
    }
}
