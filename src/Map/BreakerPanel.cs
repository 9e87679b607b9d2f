/*
 * Registers the breaker panel as a hold-to-use interactable and keeps a static handle to the most
 * recently enabled panel. It can be used only during gameplay by a living local player while the
 * sabotage service reports the lights out. Beginning and finishing the hold each send a request to
 * that service, and each frame an alarm light is switched to match the blackout state.
 */
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Interaction;
using LastLie.Sabotage;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>Hold E on the breaker panel to restore power during a blackout.</summary>
    public class BreakerPanel : MonoBehaviour, IInteractable
    {
        public static BreakerPanel Instance { get; private set; }
        public UnityEngine.Vector3 Position => transform.position;

        void OnEnable() { Instance = this; InteractableRegistry.Register(this); }
        void OnDisable()
        {
            // The handle is cleared only if it still points here, so disabling an older panel
            // after a newer one was enabled leaves the newer handle in place.
            if (Instance == this) Instance = null;
            InteractableRegistry.Unregister(this);
        }

        public bool IsAvailable
        {
            get
            {
                var g = GameSession.Instance;
                return g != null && g.Match.Current == MatchPhase.Gameplay && g.LocalIsAlive
                    && SabotageService.Instance != null && SabotageService.Instance.LightsOut;
            }
        }
        public string Prompt => "Restore the lights";
        public float HoldSeconds => SabotageService.LightsFixSeconds;
        public void OnBegin() => SabotageService.Instance?.RequestBeginFixLights();
        public void OnComplete() => SabotageService.Instance?.RequestFixLights();
        public void OnCancel() { }

        public GameObject alarmLight;
        void Update()
        {
            bool lightsOut = SabotageService.Instance != null && SabotageService.Instance.LightsOut;
            if (alarmLight != null && alarmLight.activeSelf != lightsOut) alarmLight.SetActive(lightsOut);
        }
    }
}
