/*
 * Gives the HUD a name, key hint and cooldown for each ability, plus an Activate call to run it.
 * Sprint keeps its own timers in local game time. Sabotage reads its cooldown from the sabotage
 * service and asks that service to start the effect.
 */
using LastLie.Audio;
using LastLie.Data;
using LastLie.Sabotage;
using LastLie.Utilities;
using UnityEngine;

namespace LastLie.Players
{
    public abstract class Ability
    {
        public abstract string Name { get; }
        public abstract string KeyHint { get; }
        public abstract float CooldownRemaining { get; }
        public abstract void Activate();
        public virtual bool IsActive => false;
    }

    /// <summary>Timed burst of speed for every role.</summary>
    public class SprintAbility : Ability
    {
        readonly float _duration, _cooldown;
        float _activeUntil;
        float _readyAt;

        public SprintAbility(float duration, float cooldown)
        {
            _duration = duration;
            _cooldown = cooldown;
        }

        public override string Name => "Sprint";
        public override string KeyHint => "Shift";
        /// <summary>
        /// The cooldown runs from activation, so it includes the active time. Duration 3 and
        /// cooldown 8 used at t=10 give IsActive until 13 and CooldownRemaining 0 from 18.
        /// </summary>
        public override float CooldownRemaining => Mathf.Max(0, _readyAt - Time.time);
        public override bool IsActive => Time.time < _activeUntil;

        public override void Activate()
        {
            // A press during cooldown is ignored silently, unlike sabotage, which plays an error
            // sound.
            if (CooldownRemaining > 0) return;
            _activeUntil = Time.time + _duration;
            _readyAt = Time.time + _cooldown;
            AudioManager.Play(Sfx.Hover, 0);
        }
    }

    /// <summary>Liar ability: starts one sabotage, limited by its server cooldown.</summary>
    public class SabotageAbility : Ability
    {
        readonly SabotageDefinition _def;
        readonly int _slot;

        public SabotageAbility(SabotageDefinition def, int slot)
        {
            _def = def;
            _slot = slot;
        }

        public SabotageType Type => _def.type;
        public override string Name => _def.displayName;
        /// <summary>
        /// Shown as a one-based key, so slot 0 reads "1".
        /// </summary>
        public override string KeyHint => (_slot + 1).ToString();

        public override float CooldownRemaining
        {
            get
            {
                SabotageService sab = SabotageService.Instance;
                // With no sabotage service there is nothing to wait for. Otherwise the ready time
                // is looked up by the sabotage type's numeric value.
                return sab == null ? 0 : NetClock.Remaining(sab.LocalReadyAt[(byte)_def.type]);
            }
        }

        public override void Activate()
        {
            if (CooldownRemaining > 0)
            {
                AudioManager.Play(Sfx.Error, 0);
                return;
            }
            // Does nothing when no service exists.
            SabotageService.Instance?.RequestSabotage(_def.type);
        }
    }
}
