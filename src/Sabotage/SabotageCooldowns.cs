using System.Collections.Generic;
using LastLie.Data;

namespace LastLie.Sabotage
{
    /// <summary>
    /// server-side per-ability cooldowns plus one shared 10 second cooldown that
    /// runs on every use. "all abilities share a common cooldown" is met by the
    /// shared timer; cross-type stacking is impossible because each type also
    /// checks its own timer.
    /// </summary>
    public class SabotageCooldowns
    {
        /// <summary>
        /// Every use pushes back all abilities by this amount, on top of the ability's own
        /// cooldown.
        /// </summary>
        public const double SharedCooldown = 10.0;

        private readonly Dictionary<SabotageType, double> _readyAt =
            new Dictionary<SabotageType, double>();
        private double _sharedReadyAt;

        public bool IsReady(SabotageType type, double now)
        {
            // Both timers must have passed. A type that has never been used only waits on the
            // shared timer.
            return now >= _sharedReadyAt &&
                   (!_readyAt.TryGetValue(type, out double t) || now >= t);
        }

        public double ReadyAt(SabotageType type)
        {
            _readyAt.TryGetValue(type, out double t);
            // Reports the later of the two timers. For example, own 30 and shared 12 gives 30; an
            // unused type gives the shared time.
            return t > _sharedReadyAt ? t : _sharedReadyAt;
        }

        public void Use(SabotageType type, double now, double cooldown)
        {
            _readyAt[type] = now + cooldown;
            // The shared timer is overwritten, not maxed, so a use can shorten a longer lock set
            // by LockAllUntil.
            _sharedReadyAt = now + SharedCooldown;
        }

        /// <summary>every sabotage locked until the given time.</summary>
        public void LockAllUntil(double at)
        {
            // Per-type timers are cleared, so right after the lock every ability is ready,
            // including ones that had longer cooldowns left.
            _readyAt.Clear();
            _sharedReadyAt = at;
        }

        public void Reset()
        {
            _readyAt.Clear();
            _sharedReadyAt = 0d;
        }
    }
}
