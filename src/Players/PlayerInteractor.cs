/*
 * Runs hold-to-interact for the owning player. Each frame it picks the best interactable within
 * range and starts a hold when the interact input or BotHold is active. It then adds up time and
 * calls OnComplete once the target's HoldSeconds have passed. Releasing the input, switching to
 * another target, or the target becoming unavailable calls OnCancel instead.
 */
using LastLie.Data;
using LastLie.Interaction;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Players
{
    public class PlayerInteractor : NetworkBehaviour
    {
        public IInteractable Current { get; private set; }

        private IInteractable _holding;
        private float _held;
        private float _holdTotal;
        /// <summary>
        /// Set when a hold starts and cleared only once the input is released, so keeping the
        /// button down through a completion does not start another hold.
        /// </summary>
        private bool _waitRelease;

        public bool IsHolding => _holding != null;
        public float HoldProgress01 => _holding == null || _holdTotal <= 0f ? 0f : Mathf.Clamp01(_held / _holdTotal);

        public bool BotHold { get; set; }

        private void Update()
        {
            if (!IsOwner || !IsSpawned)
            {
                return;
            }

            var session = Gameplay.GameSession.Instance;
            float range = GameDatabase.Config.interactRange;
            Current = session != null ? InteractableRegistry.FindBest(transform.position, range) : null;

            bool holdInput = GameInput.InteractHeld || BotHold;

            if (_holding != null)
            {
                // A cancel returns right away; a new hold can start only after the input is
                // released.
                if (!holdInput || _holding != Current || !_holding.IsAvailable)
                {
                    _holding.OnCancel();
                    _holding = null;
                    return;
                }

                _held += Time.deltaTime;
                if (_held >= _holdTotal)
                {
                    var done = _holding;
                    _holding = null;
                    done.OnComplete();
                }

                return;
            }

            if (holdInput && Current != null && !_waitRelease)
            {
                _holding = Current;
                _held = 0f;
                _holdTotal = Current.HoldSeconds;
                _waitRelease = true;
                _holding.OnBegin();

                // A zero or negative hold time completes in the same frame as OnBegin.
                if (_holdTotal <= 0f)
                {
                    var instant = _holding;
                    _holding = null;
                    instant.OnComplete();
                }
            }

            if (!holdInput)
            {
                _waitRelease = false;
            }
        }
    }
}
