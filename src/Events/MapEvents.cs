/*
 * Runs timed global events on the server during gameplay and mirrors their state to every client
 * through network variables. ServerBeginRound schedules the first event. Each ServerTick then
 * either expires the active event or, once the scheduled time passes and the per-round cap allows,
 * draws a new one by weight from the database. Event assets act through a shared EventContext in
 * ServerBegin and ServerEnd. The mystery package uses this to place a package; a client requests
 * the claim, and the server checks and rewards it.
 */
using System.Collections.Generic;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Map;
using LastLie.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Events
{
    // ------------------------------------------------------------- Base event

    /// <summary>
    /// A short-lived global event. Subclasses define what happens on the server
    /// when it begins/ends. Clients read <see cref="EventService.ActiveEvent"/>
    /// to react visually.
    /// </summary>
    public abstract class GameEventDefinition : ScriptableObject
    {
        public string id;
        public string displayName;
        [TextArea] public string description;

        /// <summary>Return false to skip this event for a round.</summary>
        public virtual bool CanStart(EventContext ctx) { return true; }
        /// <summary>
        /// Called on the server when the event starts, before ActiveEvent and its end time are set.
        /// ServerEnd runs after both have been cleared.
        /// </summary>
        public abstract void ServerBegin(EventContext ctx);
        public virtual void ServerEnd(EventContext ctx) { }
        public Color color = new Color(1f, 0.8f, 0.2f);
        public float duration = 15f;
        /// <summary>
        /// Relative chance in the weighted draw. A weight of 0 removes the event from random
        /// selection, but ServerStart can still start it by index.
        /// </summary>
        [Min(0)] public float weight = 1f;
    }

    public class EventContext
    {
        public GameSession Session;
        public LastLie.Sabotage.SabotageService Sabotage;
        public LastLie.Tasks.TaskService Tasks;
        public EventService Events;
        public System.Random Rng;
    }

    // ---------------------------------------------------------- Mystery package

    /// <summary>Spawns a package in the map. First player who reaches it gets a
    /// random advantage or a hint.</summary>
    [CreateAssetMenu(menuName = "Last Lie/Events/Mystery Package", fileName = "Event_MysteryPackage")]
    public class MysteryPackageEvent : GameEventDefinition
    {
        public int coinReward = 20;

        public override void ServerBegin(EventContext ctx) { ctx.Events.ServerSpawnPackage(this); }
        public override void ServerEnd(EventContext ctx) { ctx.Events.ServerDespawnPackage(); }
    }

    /// <summary>
    /// Spawns and resolves global events during gameplay. Lives next to the
    /// GameSession component.
    /// Synchronised state: which event is active and when it ends.
    /// </summary>
    public class EventService : NetworkBehaviour
    {
        public static EventService Instance { get; private set; }

        /// <summary>
        /// Index into GameDatabase.events, or -1 when no event is running. ActiveEndsAt holds the
        /// NetClock time at which it expires.
        /// </summary>
        public readonly NetworkVariable<int> ActiveEvent = new NetworkVariable<int>(
            -1, NetworkVariableReadPermission.Everyone);
        public readonly NetworkVariable<double> ActiveEndsAt = new NetworkVariable<double>(
            0.0, NetworkVariableReadPermission.Everyone);
        public readonly NetworkVariable<float> SpeedMultiplier = new NetworkVariable<float>(
            1f, NetworkVariableReadPermission.Everyone);
        public readonly NetworkVariable<bool> PackageActive = new NetworkVariable<bool>(
            false, NetworkVariableReadPermission.Everyone);
        public readonly NetworkVariable<Vector3> PackagePosition = new NetworkVariable<Vector3>(
            default, NetworkVariableReadPermission.Everyone);

        /// <summary>
        /// Maps the index back to its asset, returning null for -1 or for an index beyond the
        /// database array.
        /// </summary>
        public GameEventDefinition Active =>
            ActiveEvent.Value >= 0 && ActiveEvent.Value < GameDatabase.Instance.events.Length
                ? GameDatabase.Instance.events[ActiveEvent.Value] : null;

        public float ActiveRemaining
        {
            get
            {
                return NetClock.Remaining(ActiveEndsAt.Value);
            }
        }

        // ------------------------------------------------------------ Server

        private GameSession _session;
        private EventContext _ctx;
        private double _nextAt;
        private int _countThisRound;
        private MysteryPackageEvent _packageDef;

        private void Awake()
        {
            _session = GetComponent<GameSession>();
        }

        public override void OnNetworkSpawn()
        {
            Instance = this;
            ActiveEvent.OnValueChanged += OnActiveChanged;
            // Built once per spawn and captures the session's services and its shared Rng, so
            // ServerStart and StartRandom depend on OnNetworkSpawn having run.
            _ctx = new EventContext
            {
                Session = _session, Sabotage = _session.Sabotage,
                Tasks = _session.Tasks, Events = this, Rng = _session.Rng
            };
        }

        public override void OnNetworkDespawn()
        {
            ActiveEvent.OnValueChanged -= OnActiveChanged;
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public static event System.Action<GameEventDefinition> EventStarted;

        /// <summary>
        /// Raises EventStarted only for a valid new index, so clearing to -1 at the end of an event
        /// raises nothing.
        /// </summary>
        private void OnActiveChanged(int previous, int current)
        {
            if (current >= 0 && current < GameDatabase.Instance.events.Length)
            {
                EventStarted?.Invoke(GameDatabase.Instance.events[current]);
            }
        }

        public void ServerBeginRound()
        {
            ServerEndGameplay();
            _countThisRound = 0;
            // For example, at time 100 with the default 25-second delay, the first draw happens on
            // the first tick at or after 125.
            _nextAt = NetClock.Now + _session.Config.firstEventDelay;
        }

        public void ServerReset()
        {
            ServerEndGameplay();
        }

        public void ServerTick()
        {
            var now = NetClock.Now;

            // Nothing new starts while an event is running. An expired event is ended here, and
            // the next draw waits for a later tick.
            if (ActiveEvent.Value >= 0)
            {
                if (now >= ActiveEndsAt.Value)
                {
                    EndActive();
                }
                return;
            }

            if (_countThisRound < _session.Config.maxEventsPerRound && now >= _nextAt)
            {
                StartRandom();
            }
        }

        public void ServerEndGameplay()
        {
            if (ActiveEvent.Value >= 0)
            {
                EndActive();
            }
            SpeedMultiplier.Value = 1f;
            PackageActive.Value = false;
        }

        public void ServerStart(int index)
        {
            var db = GameDatabase.Instance;
            if (index < 0 || index >= db.events.Length) return;

            if (ActiveEvent.Value >= 0)
            {
                EndActive();
            }

            var evt = db.events[index];
            evt.ServerBegin(_ctx);
            ActiveEndsAt.Value = NetClock.Now + evt.duration;
            ActiveEvent.Value = index;
            // Direct calls also count toward maxEventsPerRound and reschedule the next draw, just
            // like random ones.
            _countThisRound++;

            var iv = _session.Config.eventInterval;
            // The next draw is measured from the event's end. At time 100, with a 15-second event,
            // an interval of (30, 45) and a roll of 0.5, it comes at 100 + 15 + 37.5 = 152.5.
            _nextAt = NetClock.Now + evt.duration + Mathf.Lerp(iv.x, iv.y, (float)_session.Rng.NextDouble());

            QaLog.Info("EVENT", "Started " + evt.id);
        }

        private void StartRandom()
        {
            var db = GameDatabase.Instance;
            var candidates = new System.Collections.Generic.List<int>();
            var total = 0f;
            // Collects the events that have a positive weight and whose CanStart accepts the
            // current context, summing their weights.
            for (var i = 0; i < db.events.Length; i++)
            {
                if (db.events[i].weight > 0f && db.events[i].CanStart(_ctx))
                {
                    candidates.Add(i);
                    total += db.events[i].weight;
                }
            }
            if (candidates.Count == 0)
            {
                _nextAt = NetClock.Now + 5; // try again soon
                return;
            }

            // Walks the cumulative weights. With weights 1, 2 and 1 (total 4) and a random value
            // of 0.6, the roll is 2.4. It drops to 1.4, then to -0.6 at the second event, which
            // starts.
            var roll = (float)_session.Rng.NextDouble() * total;
            foreach (var c in candidates)
            {
                roll -= db.events[c].weight;
                if (roll <= 0f)
                {
                    ServerStart(c);
                    return;
                }
            }
            // Reached only if rounding leaves the roll just above zero after the last subtraction,
            // in which case the last candidate is taken.
            ServerStart(candidates[candidates.Count - 1]);
        }

        private void EndActive()
        {
            var evt = Active;
            // Active is read before the index is cleared, so the event's cleanup runs with no
            // event marked active.
            ActiveEvent.Value = -1;
            ActiveEndsAt.Value = 0;
            if (evt != null)
            {
                evt.ServerEnd(_ctx);
                QaLog.Info("EVENT", "Ended " + evt.id);
            }
        }

        public void ServerSpawnPackage(MysteryPackageEvent def)
        {
            _packageDef = def;
            var spots = SpawnPoint.PackageSpots;
            // When no package spots are registered, the package is placed at the world origin.
            PackagePosition.Value = spots.Count > 0
                ? spots[_session.Rng.Next(spots.Count)].position
                : Vector3.zero;
            PackageActive.Value = true;
        }

        public void ServerDespawnPackage()
        {
            PackageActive.Value = false;
        }

        // Called by the client when it steps into the package. Resolved on server.
        public void RequestClaimPackage()
        {
            ClaimPackageRpc();
        }

        [Rpc(SendTo.Server)]
        private void ClaimPackageRpc(RpcParams rpcParams = default)
        {
            // The claimant is identified by the RPC's sender id rather than by an argument.
            var sender = rpcParams.Receive.SenderClientId;
            var rec = _session.Registry.ByClient(sender);
            // Silently drops claims from unknown senders, from players who cannot act, for a
            // package already taken, or in any phase other than Gameplay.
            if (rec == null || !rec.CanAct || !PackageActive.Value ||
                _session.Match.Current != MatchPhase.Gameplay)
            {
                return;
            }
            if (!_session.IsInRange(rec, PackagePosition.Value, _session.Config.interactRange))
            {
                QaLog.Rejected("PACKAGE", rec.Name + " too far");
                return;
            }

            // The flag is cleared before the reward, so a later claim fails the PackageActive
            // check above and each package pays out once.
            PackageActive.Value = false;
            _session.ToastAll(rec.Name + " opened the Mystery Package!", ToastStyle.Info);

            // Outcome: the Liar gets recharged sabotages, citizens get intel or coins.
            if (rec.Role == RoleType.Liar)
            {
                _session.Sabotage.ServerResetCooldowns(rec);
                _session.ToastTo(sender, "Jackpot: all your sabotages are recharged.", ToastStyle.Danger);
            }
            else
            {
                // 50% intel reveal, otherwise a little coin.
                var citizens = _session.Registry.Where(p =>
                    p.Participant && p.Role == RoleType.Citizen && p != rec);
                // A citizen is revealed only when another participating citizen exists and Next(2)
                // returns 0. Otherwise coins are paid.
                if (citizens.Count > 0 && _session.Rng.Next(2) == 0)
                {
                    var clearOne = citizens[_session.Rng.Next(citizens.Count)];
                    _session.ToastTo(sender, "Intel: " + clearOne.Name + " is NOT the Liar.", ToastStyle.Success);
                }
                else
                {
                    // The reward falls back to 20 when there is no definition, and it is scaled by
                    // the task service's coin multiplier. For example, a reward of 20 with a
                    // multiplier of 2 adds 40 to RoundCoins.
                    var coins = (_packageDef != null ? _packageDef.coinReward : 20)
                        * _session.Tasks.CoinMultiplier;
                    rec.RoundCoins += coins;
                    _session.ToastTo(sender, "You found " + coins + " coins.", ToastStyle.Success);
                }
            }

            QaLog.Info("PACKAGE", "claimed by " + rec.Name);
        }
    }
}
