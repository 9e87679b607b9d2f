/*
 * Turns a physical task station into something the local player can interact with. Each enabled
 * station adds itself to a static lookup by key, to a static list and to the interaction registry,
 * and removes itself when disabled. Availability, the prompt, the hold time and the highlight all
 * rest on one check, LocalStep. LocalStep needs a session in the Gameplay phase with the local
 * player alive, then asks the task service for the local player's step at this station's key.
 * Starting and finishing a hold are passed to the task service as requests naming the station key.
 */
using System.Collections.Generic;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Interaction;
using LastLie.Tasks;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>One physical station; many tasks reference it by key.</summary>
    public class TaskStation : MonoBehaviour, IInteractable
    {
        public string stationKey;
        public string displayName;

        /// <summary>Glowing marker shown while the local player has a step here.</summary>
        [Tooltip("Glowing ring shown when the local player has a step here.")]
        public GameObject highlight;

        static readonly Dictionary<string, TaskStation> _byKey = new Dictionary<string, TaskStation>();
        static readonly List<TaskStation> _all = new List<TaskStation>();

        public static IReadOnlyList<TaskStation> All => _all;
        public static TaskStation Find(string key) =>
            key != null && _byKey.TryGetValue(key, out var s) ? s : null;

        // IInteractable
        public Vector3 Position => transform.position;

        void OnEnable()
        {
            // If two enabled stations share a key, the later one overwrites this entry, so Find
            // returns the station enabled last.
            _byKey[stationKey] = this;
            _all.Add(this);
            InteractableRegistry.Register(this);
        }

        void OnDisable()
        {
            // The entry is removed only if it still points to this station, so disabling an older
            // duplicate does not drop the newer one.
            if (_byKey.TryGetValue(stationKey, out var s) && s == this) _byKey.Remove(stationKey);
            _all.Remove(this);
            InteractableRegistry.Unregister(this);
        }

        static TaskService Tasks => GameSession.Instance != null ? GameSession.Instance.Tasks : null;

        /// <summary>
        /// The local player's applicable step at this station, if any - only
        /// while the match is in play and the local player is alive.
        /// </summary>
        bool LocalStep(out TaskService.LocalTask task, out TaskStep step)
        {
            task = default;
            step = null;
            var session = GameSession.Instance;
            if (session == null || session.Match.Current != MatchPhase.Gameplay || !session.LocalIsAlive)
                return false;
            return session.Tasks.LocalStepAt(stationKey, out task, out step);
        }

        public bool IsAvailable => LocalStep(out _, out _);

        public string Prompt
        {
            get
            {
                if (!LocalStep(out var task, out var step)) return null;
                int total = task.Def.steps.Length;
                // Step counts from zero: step 1 of a three-step task shows "(2/3)", and a one-step
                // task shows no counter.
                string where = total > 1 ? $"  ({task.Step + 1}/{total})" : "";
                return $"{task.Def.displayName}: {step.label}{where}";
            }
        }

        /// <summary>
        /// The hold time is 0 when the local player has no step here.
        /// </summary>
        public float HoldSeconds => LocalStep(out _, out var step) ? step.holdSeconds : 0f;

        public void OnBegin() => Tasks?.RequestBegin(stationKey);
        public void OnComplete() => Tasks?.RequestComplete(stationKey);
        public void OnCancel() { }

        void Update()
        {
            // Show a pulsing marker while the local player has a step here.
            if (highlight == null) return;
            bool show = LocalStep(out _, out _);
            if (highlight.activeSelf != show) highlight.SetActive(show);
            if (show)
            {
                // X and Z scale swing between 0.94 and 1.06, one full cycle about every 2.1
                // seconds (2π/3).
                float pulse = 1f + Mathf.Sin(Time.time * 3f) * 0.06f;
                highlight.transform.localScale = new Vector3(pulse, 1f, pulse);
            }
        }
    }
}
