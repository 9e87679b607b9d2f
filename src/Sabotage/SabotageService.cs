/*
 * Runs the Liar's sabotages with the server in charge. Clients only call the Request methods,
 * which send server RPCs. The server writes effects into NetworkVariables: a bitmask of locked
 * doors and two end times. Every client reads them through IsDoorLocked, LightsOut and Blackout.
 * ServerTick must be called again and again on the server to release doors and clear end times
 * that have passed. Cooldown ready times stay in server-side SabotageCooldowns and go only to the
 * Liar, through a targeted RPC into LocalReadyAt.
 */
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Interaction;
using LastLie.Map;
using LastLie.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Sabotage
{
    /// <summary>
    /// Server-validated liar sabotages. Clients only REQUEST; effects are replicated through
    /// NetworkVariables so doors/lights follow existing gameplay physics and UI code.
    /// </summary>
    public partial class SabotageService : NetworkBehaviour
    {
        /// <summary>
        /// Bit i set means door i is locked. For example, doors 0 and 3 locked gives 9. Only ids 0
        /// to 30 are used, so the sign bit is never set.
        /// </summary>
        public readonly NetworkVariable<int> LockedDoors = new NetworkVariable<int>();
        /// <summary>
        /// Holds a NetClock time. A value of 0 means the effect is off, and ServerEndGameplay and
        /// ServerTick both write 0.
        /// </summary>
        public readonly NetworkVariable<double> LightsOutUntil = new NetworkVariable<double>();
        public readonly NetworkVariable<double> BlackoutUntil = new NetworkVariable<double>();
        /// <summary>
        /// Has one slot per SabotageType value, indexed by casting the loop index to SabotageType.
        /// It is filled only on the client that receives CooldownsRpc.
        /// </summary>
        public readonly double[] LocalReadyAt = new double[System.Enum.GetValues(typeof(SabotageType)).Length];

        public const float LightsFixSeconds = 3f;
        private const string BreakerKey = "breaker";

        public static SabotageService Instance { get; private set; }
        public static event System.Action<SabotageType> Announced;
        public static event System.Action LocalCooldownsChanged;

        /// <summary>
        /// Compares against the clock as well as against 0, so clients see the effect end on time
        /// even before ServerTick writes 0.
        /// </summary>
        public bool LightsOut => LightsOutUntil.Value > 0 && NetClock.Now < LightsOutUntil.Value;
        public bool Blackout => BlackoutUntil.Value > 0 && NetClock.Now < BlackoutUntil.Value;
        /// <summary>
        /// Rejects ids outside 0..30 rather than shifting by them, which matches the 31 slots in
        /// _doorUnlockAt.
        /// </summary>
        public bool IsDoorLocked(int doorId) => doorId >= 0 && doorId < 31 && (LockedDoors.Value & (1 << doorId)) != 0;

        private GameSession _session;
        private readonly SabotageCooldowns _cooldowns = new SabotageCooldowns();
        /// <summary>
        /// Holds the unlock time for each door bit. ServerTick reads a slot only while its bit is
        /// set.
        /// </summary>
        private readonly double[] _doorUnlockAt = new double[31];
        private readonly HoldTracker _holds = new HoldTracker();

        private void Awake() => _session = GetComponent<GameSession>();
        public override void OnNetworkSpawn() => Instance = this;
        public override void OnNetworkDespawn() { if (Instance == this) Instance = null; }

        public void RequestSabotage(SabotageType type) => SabotageRpc(type);
        public void RequestBeginFixLights() => BeginFixLightsRpc();
        public void RequestFixLights() => FixLightsRpc();

        // ---------- server lifecycle ----------

        public void ServerBeginRound()
        {
            ServerEndGameplay();
            // For example, a roleReveal of 5 makes every sabotage ready 25 clock units after this
            // call.
            _cooldowns.LockAllUntil(NetClock.Now + _session.Config.roleReveal + 20.0); // no power at round start
            foreach (var p in _session.Registry.All) if (p.Role == RoleType.Liar) SendCooldowns(p);
        }

        public void ServerEndGameplay()
        {
            // Cooldowns are left as they are here. Only ServerReset also resets _cooldowns.
            LockedDoors.Value = 0;
            LightsOutUntil.Value = 0;
            BlackoutUntil.Value = 0;
            System.Array.Clear(_doorUnlockAt, 0, _doorUnlockAt.Length);
            _holds.Clear();
        }

        public void ServerReset()
        {
            ServerEndGameplay();
            _cooldowns.Reset();
        }

        public void ServerResend(ServerPlayer p)
        {
            if (p.Role == RoleType.Liar) SendCooldowns(p);
        }

        /// <summary>Admin: makes every sabotage ready now and sends the cooldowns to the given liar.</summary>
        public void ServerResetCooldowns(ServerPlayer liar)
        {
            // Locking until now makes every sabotage ready at once.
            _cooldowns.LockAllUntil(NetClock.Now);
            SendCooldowns(liar);
        }

        // ---------- effect timing ----------

        public void ServerTick()
        {
            var now = NetClock.Now;
            // Builds the new mask locally and writes it once, so the variable replicates only when
            // something changed. For example, mask 5 with door 2 expired becomes 1.
            var mask = LockedDoors.Value;
            for (var i = 0; i < _doorUnlockAt.Length; i++)
                if ((mask & (1 << i)) != 0 && now >= _doorUnlockAt[i]) mask &= ~(1 << i);
            if (mask != LockedDoors.Value) LockedDoors.Value = mask;
            if (LightsOutUntil.Value > 0 && now >= LightsOutUntil.Value) LightsOutUntil.Value = 0;
            if (BlackoutUntil.Value > 0 && now >= BlackoutUntil.Value) BlackoutUntil.Value = 0;
        }

        public void LockDoor(int doorId, float duration)
        {
            if (doorId < 0 || doorId >= _doorUnlockAt.Length) return;
            // Max means a second lock can extend a door's time but never shorten it.
            _doorUnlockAt[doorId] = System.Math.Max(_doorUnlockAt[doorId], NetClock.Now + duration);
            LockedDoors.Value |= 1 << doorId;
        }

        public void ForceBlackout(float duration)
        {
            // Like LockDoor, an overlapping call only extends the end time.
            BlackoutUntil.Value = System.Math.Max(BlackoutUntil.Value, NetClock.Now + duration);
        }

        // ---------- sabotage handlers (server) ----------

        private string TryLights(SabotageDefinition def)
        {
            // Each Try handler returns null on success, or a message telling why the request was
            // refused.
            if (LightsOut) return "The lights are already out.";
            LightsOutUntil.Value = NetClock.Now + def.duration;
            return null;
        }

        private string TryDoorLock(Vector3 pos, SabotageDefinition def)
        {
            Door best = null;
            // A targetRange of 0 or less means any distance counts. Otherwise the nearest unlocked
            // door inside the range wins.
            var bestDist = def.targetRange > 0 ? def.targetRange : float.MaxValue;
            foreach (var d in Door.All)
            {
                if (IsDoorLocked(d.doorId)) continue;
                var dist = Vector3.Distance(pos, d.transform.position);
                if (dist < bestDist) { best = d; bestDist = dist; }
            }
            if (best == null) return "No unlocked door close enough.";
            LockDoor(best.doorId, def.duration);
            return null;
        }

        private string TryFakeTask(ServerPlayer rec, Vector3 pos, SabotageDefinition def)
        {
            TaskStation best = null;
            // Unlike the door search, this range adds the server tolerance from the config.
            var bestDist = def.targetRange > 0 ? def.targetRange + _session.Config.serverRangeTolerance : float.MaxValue;
            foreach (var st in TaskStation.All)
            {
                // Stations that are already corrupted are skipped, so a second plant picks another
                // station.
                if (_session.Tasks.ServerIsCorrupted(st.stationKey)) continue;
                var dist = Vector3.Distance(pos, st.Position);
                if (dist < bestDist) { best = st; bestDist = dist; }
            }
            if (best == null) return "Stand next to a task station to plant a fake task.";
            _session.Tasks.ServerCorrupt(best.stationKey);
            _session.ToastTo(rec.ClientId, $"{best.displayName} will glitch for the next citizen.", ToastStyle.Danger);
            return null;
        }

        private string TryBlackout(SabotageDefinition def)
        {
            if (Blackout) return "A blackout is already active.";
            ForceBlackout(def.duration);
            return null;
        }

        // ---------- RPCs ----------

        [Rpc(SendTo.Server)]
        private void BeginFixLightsRpc(RpcParams rpcParams = default)
        {
            // Records when this client started holding the breaker. FixLightsRpc later checks that
            // enough time has passed since then.
            _holds.Begin(rpcParams.Receive.SenderClientId, BreakerKey, NetClock.Now);
        }

        [Rpc(SendTo.Server)]
        private void FixLightsRpc(RpcParams rpcParams = default)
        {
            var client = rpcParams.Receive.SenderClientId;
            var player = _session.Registry.ByClient(client);
            // Rejects, in order: unknown or unable players, no outage or wrong match phase, a hold
            // shorter than LightsFixSeconds, and then distance from the breaker.
            if (player == null || !player.CanAct) return;
            if (!LightsOut || _session.Match.Current != MatchPhase.Gameplay) return;
            if (!_holds.Validate(client, BreakerKey, LightsFixSeconds, NetClock.Now)) { QaLog.Rejected("LIGHTS", "fix too fast"); return; }
            var breaker = BreakerPanel.Instance;
            if (breaker == null || !_session.IsInRange(player, breaker.Position, _session.Config.interactRange))
            {
                QaLog.Rejected("LIGHTS", "too far from breaker");
                return;
            }
            // Writing 0 ends the outage for everyone at once. The lights timer is then off until
            // another lights sabotage.
            LightsOutUntil.Value = 0;
            _session.ToastAll(player.Name + " restored the lights.", ToastStyle.Success);
            QaLog.Info("LIGHTS", "fixed by " + player.Name);
        }

        private void SendCooldowns(ServerPlayer liar)
        {
            // Nothing is sent to a disconnected Liar. ServerResend can push the times again once
            // the Liar is back.
            if (!liar.Connected) return;
            var ready = new double[LocalReadyAt.Length];
            // Snapshots each type's ready time in enum order, so the index matches LocalReadyAt.
            for (var i = 0; i < ready.Length; i++) ready[i] = _cooldowns.ReadyAt((SabotageType)i);
            CooldownsRpc(ready, RpcTarget.Single(liar.ClientId, RpcTargetUse.Temp));
        }

        [Rpc(SendTo.SpecifiedInParams)]
        private void CooldownsRpc(double[] readyAt, RpcParams rpcParams)
        {
            // Only values sent by the server are accepted.
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            // Copies only as many entries as both arrays hold, so a length mismatch cannot overrun
            // either array.
            for (var i = 0; i < readyAt.Length && i < LocalReadyAt.Length; i++) LocalReadyAt[i] = readyAt[i];
            LocalCooldownsChanged?.Invoke();
        }
    }
}
