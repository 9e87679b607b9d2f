/*
 * Registers the emergency button as a hold-to-use interactable and keeps a static handle to the
 * latest enabled instance. It can be used only during gameplay by a living local player. After a
 * 0.6 second hold, completion asks the game session for a meeting; beginning and cancelling do
 * nothing.
 */
using LastLie.Interaction;
using LastLie.Data;
using LastLie.Gameplay;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>The big red button. Hold E: calls a meeting after a confirm beat.</summary>
    public class EmergencyButton : MonoBehaviour, IInteractable
    {
        public static EmergencyButton Instance { get; private set; }
        public UnityEngine.Vector3 Position => transform.position;

        void OnEnable() { Instance = this; InteractableRegistry.Register(this); }
        void OnDisable()
        {
            if (Instance == this) Instance = null;
            InteractableRegistry.Unregister(this);
        }

        public bool IsAvailable
        {
            get
            {
                var g = GameSession.Instance;
                return g != null && g.Match.Current == MatchPhase.Gameplay && g.LocalIsAlive;
            }
        }
        public string Prompt => "Call an emergency meeting";
        public float HoldSeconds => 0.6f;
        public void OnBegin() { }
        public void OnComplete() => GameSession.Instance?.RequestEmergencyMeeting();
        public void OnCancel() { }
    }
}
