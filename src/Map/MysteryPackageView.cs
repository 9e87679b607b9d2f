using LastLie.Events;
using LastLie.Interaction;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>
    /// The Mystery Package on the floor: present whenever EventService says
    /// one is, and absent the rest of the time. Holding the interaction on
    /// it asks the server to claim it.
    /// </summary>
    public class MysteryPackageView : MonoBehaviour, IInteractable
    {
        /// <summary>The visible package object.</summary>
        public GameObject visual;

        // IInteractable
        public Vector3 Position => transform.position;

        void OnEnable()  => InteractableRegistry.Register(this);
        void OnDisable() => InteractableRegistry.Unregister(this);

        /// <summary>
        /// Treated as inactive whenever no EventService exists, so the view never dereferences a
        /// null instance.
        /// </summary>
        static bool Active =>
            EventService.Instance != null && EventService.Instance.PackageActive.Value;

        public bool IsAvailable
        {
            get
            {
                var session = Gameplay.GameSession.Instance;
                // Only a living player may claim it, and only during Gameplay.
                return Active && session != null
                    && session.Match.Current == Data.MatchPhase.Gameplay
                    && session.LocalIsAlive;
            }
        }

        public string Prompt => "Open the Mystery Package";
        public float HoldSeconds => 1f;
        public void OnBegin() { }

        /// <summary>
        /// The claim goes to the server; nothing changes locally on completion.
        /// </summary>
        public void OnComplete()
            => EventService.Instance?.RequestClaimPackage();

        public void OnCancel() { }

        void Update()
        {
            bool active = Active;
            // SetActive is called only when the state differs, not every frame.
            if (visual != null && visual.activeSelf != active) visual.SetActive(active);
            if (!active) return;
            // The server-held position is followed every frame while active, so a package moved
            // between spots follows.
            transform.position = EventService.Instance.PackagePosition.Value;
            if (visual == null) return;
            // Bobs 0.48 to 0.72 units above the anchor while spinning 60 degrees per second.
            visual.transform.localPosition = Vector3.up * (0.6f + Mathf.Sin(Time.time * 2.5f) * 0.12f);
            visual.transform.Rotate(0f, 60f * Time.deltaTime, 0f);
        }
    }
}
