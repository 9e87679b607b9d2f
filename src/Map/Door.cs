/*
 * Switches a corridor door between open and locked by polling the sabotage service each frame for
 * its id. A state change switches the blocking collider and barrier visual at once, recolours the
 * status lights, and plays a door sound if the local player is within 14 units. The sliding leaves
 * then ease toward their new position over the following frames. Every enabled door is kept in one
 * static list sorted by id.
 */
using LastLie.Audio;
using LastLie.Players;
using LastLie.Sabotage;
using System.Collections.Generic;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>
    /// Corridor door: sliding leaves that retract open, with a closed-state
    /// field barrier when Door Lock sabotage is active. Driven by
    /// SabotageService's door lock state.
    /// </summary>
    public class Door : MonoBehaviour
    {
        public int doorId;
        public string displayName;
        public Collider blocker;            // blocks players+enemies while locked
        public GameObject barrierVisual;    // energy field panel

        // Sliding door: metal leaves retract along leafAxis when open and
        // close back to the opening edges when locked.
        public Transform leafA, leafB;
        public Vector3 leafAxis = Vector3.right;
        public float openOffset = 2.3f;
        public float closedOffset = 0.76f;

        // Status lights: red = locked, teal = open.
        public Renderer[] statusLights;

        bool _locked;
        /// <summary>
        /// Only the leaf animation follows this value; the blocker and barrier switch at once and
        /// do not wait for it to reach 1.
        /// </summary>
        float _closed01;                    // 0 open .. 1 closed
        MaterialPropertyBlock _mpb;
        static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        static readonly int Emission = Shader.PropertyToID("_EmissionColor");

        static readonly List<Door> _all = new();
        public static IReadOnlyList<Door> All => _all;

        void OnEnable()
        {
            _all.Add(this);
            _all.Sort((a, b) => a.doorId.CompareTo(b.doorId));
            // Resets the cached state to unlocked, so if sabotage already has this door locked,
            // the next Update sees the mismatch and runs the lock path, sound included.
            _locked = false;
            Apply(false);
            ApplyLeaves();
            ApplyLights();
        }
        void OnDisable() => _all.Remove(this);

        void Update()
        {
            bool locked = SabotageService.Instance != null && SabotageService.Instance.IsDoorLocked(doorId);
            if (locked != _locked)
            {
                _locked = locked;
                Apply(locked);
                ApplyLights();
                var local = PlayerController.Local;
                if (local != null && Vector3.Distance(local.transform.position, transform.position) < 14f)
                    AudioManager.Play(Sfx.Door);
            }
            float target = _locked ? 1f : 0f;
            if (!Mathf.Approximately(_closed01, target))
            {
                // At 3.5 per second, a full open or close takes about 0.29 seconds.
                _closed01 = Mathf.MoveTowards(_closed01, target, Time.deltaTime * 3.5f);
                ApplyLeaves();
            }
        }

        void Apply(bool locked)
        {
            if (blocker != null) blocker.enabled = locked;
            if (barrierVisual != null) barrierVisual.SetActive(locked);
        }

        void ApplyLeaves()
        {
            float eased = 1f - Mathf.Pow(1f - _closed01, 3f);   // quick out, soft in
            // The value is eased with a cubic ease-out, then the offset shrinks from openOffset
            // toward closedOffset; with the defaults at _closed01 = 0.5, eased is 1 - 0.125 =
            // 0.875 and the offset is 2.3 + (0.76 - 2.3) * 0.875, about 0.95.
            float offset = Mathf.Lerp(openOffset, closedOffset, eased);
            if (leafA != null)
                leafA.localPosition = -leafAxis * offset + Vector3.up * leafA.localPosition.y;
            if (leafB != null)
                leafB.localPosition = leafAxis * offset + Vector3.up * leafB.localPosition.y;
        }

        void ApplyLights()
        {
            if (statusLights == null) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            Color c = _locked ? new Color(1f, 0.2f, 0.22f) : new Color(0.2f, 0.9f, 0.8f);
            foreach (var l in statusLights)
            {
                if (l == null) continue;
                // The existing block is read first so other per-renderer overrides survive, and
                // the property block recolours each renderer without creating material copies.
                l.GetPropertyBlock(_mpb);
                _mpb.SetColor(BaseColor, c);
                _mpb.SetColor(Emission, c * 2.5f);
                l.SetPropertyBlock(_mpb);
            }
        }
    }
}
