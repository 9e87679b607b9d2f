using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Utilities;
using Unity.Netcode;

namespace LastLie.Sabotage
{
    public partial class SabotageService
    {
        /// <summary>
        /// The server rule for a sabotage request. Each rejection returns before any state
        /// changes, so a refused request costs no cooldown.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void SabotageRpc(SabotageType type, RpcParams rpcParams = default)
        {
            var client = rpcParams.Receive.SenderClientId;
            var rec = _session.Registry.ByClient(client);
            var def = GameDatabase.Instance.GetSabotage(type);
            var now = NetClock.Now;
            if (rec == null || !rec.CanAct || GameDatabase.Instance.GetRole(rec.Role)?.canSabotage != true)
            {
                QaLog.Rejected("SABOTAGE", $"client {client} cannot sabotage");
                return;
            }
            if (_session.Match.Current != MatchPhase.Gameplay) { QaLog.Rejected("SABOTAGE", $"{rec.Name} wrong phase"); return; }
            if (def == null || !_cooldowns.IsReady(type, now)) { QaLog.Rejected("SABOTAGE", $"{rec.Name} {type} not ready"); return; }

            _session.TryGetPosition(rec, out var pos);
            var reason = type switch
            {
                SabotageType.Lights => TryLights(def),
                SabotageType.DoorLock => TryDoorLock(pos, def),
                SabotageType.FakeTask => TryFakeTask(rec, pos, def),
                _ => TryBlackout(def),
            };
            // A failed effect tells only the sender why; cooldowns and coins stay untouched.
            if (reason != null)
            {
                _session.ToastTo(client, reason, ToastStyle.Warning);
                QaLog.Rejected("SABOTAGE", $"{rec.Name} {type}: {reason}");
                return;
            }

            _cooldowns.Use(type, now, def.cooldown);
            rec.RoundCoins += _session.Config.sabotageCoins;
            SendCooldowns(rec);
            // An empty announcement keeps the sabotage silent: no toast, no sound, no shake.
            if (!string.IsNullOrEmpty(def.announcement)) AnnounceRpc(type);
            QaLog.Info("SABOTAGE", $"{rec.Name} started {type}");
        }

        /// <summary>Runs on every peer, the host included, so everyone hears the alarm.</summary>
        [Rpc(SendTo.ClientsAndHost)]
        private void AnnounceRpc(SabotageType type, RpcParams rpcParams = default)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            Announced?.Invoke(type);
        }
    }
}
