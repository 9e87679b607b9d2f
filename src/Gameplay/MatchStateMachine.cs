/*
 * Runs the match on the server as a phase state machine and replicates its progress to every
 * client through network variables. On spawn the server registers one state object per phase and
 * enters Lobby. Each frame it ticks only the current state, which moves on by calling ChangeState
 * when its timer runs out or a condition is met. The public ServerTry and ServerEnd methods let
 * other server code start rounds, call meetings or cut phases short, and each is guarded by the
 * current phase. Listeners on clients and on the server hear about phase changes through the
 * static PhaseChanged event.
 */
using System;
using System.Collections.Generic;
using LastLie.Art;
using LastLie.Core;
using LastLie.Data;
using LastLie.Map;
using LastLie.Networking;
using LastLie.QA;
using LastLie.Utilities;
using LastLie.Voting;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Gameplay
{
    /// <summary>
    /// Server authority for the whole match. One class owns every phase.
    ///
    ///   Lobby -> Starting -> RoleReveal -> Gameplay -> Discussion -> Voting -> Result -> (Lobby)
    ///
    /// All state changes happen server-side; clients only observe NetworkVariables.
    /// </summary>
    public class MatchStateMachine : NetworkBehaviour
    {
        /// <summary>
        /// Static, so listeners need no reference to the instance; it is raised once on spawn with
        /// the current phase and again on every replicated change.
        /// </summary>
        public static event Action<MatchPhase> PhaseChanged;

        /// <summary>
        /// Absolute network time at which the current phase ends, or 0 for an untimed phase;
        /// TimeRemaining and TimeUp both read it.
        /// </summary>
        public readonly NetworkVariable<double> PhaseEndsAt = new NetworkVariable<double>(
            0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Network time when Gameplay was last entered; the emergency button's unlock delay is
        /// measured from here.
        /// </summary>
        public readonly NetworkVariable<double> GameplayStartedAt = new NetworkVariable<double>(
            0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Incremented each time RoleReveal is entered, so the first round is 1.
        /// </summary>
        public readonly NetworkVariable<int> Round = new NetworkVariable<int>(
            0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Filled by FinishRound; ulong.MaxValue in a client id field means there was no liar or no
        /// ejected player.
        /// </summary>
        public readonly NetworkVariable<RoundResult> LastResult = new NetworkVariable<RoundResult>(
            default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Only overwritten when ChangeState receives a message, so a phase change without one
        /// keeps the previous text; for example, RoleReveal still shows "Round starting".
        /// </summary>
        public readonly NetworkVariable<FixedString128Bytes> PhaseMessage = new NetworkVariable<FixedString128Bytes>(
            default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Why the current discussion began; it is set just before the phase switches to
        /// Discussion.
        /// </summary>
        public readonly NetworkVariable<DiscussionTrigger> LastTrigger = new NetworkVariable<DiscussionTrigger>(
            default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>
        /// The authoritative replicated phase; clients observe it and raise PhaseChanged.
        /// </summary>
        public readonly NetworkVariable<MatchPhase> Phase = new NetworkVariable<MatchPhase>(
            MatchPhase.Lobby, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        public MatchPhase Current => Phase.Value;
        public float TimeRemaining => NetClock.Remaining(PhaseEndsAt.Value);

        internal GameSession Session { get; private set; }
        internal GameConfig Config => Session.Config;

        /// <summary>
        /// Server-only: filled in OnNetworkSpawn, so on clients it stays empty and _state stays
        /// null.
        /// </summary>
        readonly Dictionary<MatchPhase, MatchState> _states = new Dictionary<MatchPhase, MatchState>();
        MatchState _state;
        /// <summary>
        /// Counted by FinishRound and compared against the -rounds argument whenever Lobby is
        /// entered.
        /// </summary>
        internal int CompletedRounds;

        void Awake()
        {
            // Fetched in Awake so that Session and Config can be used before any state first runs.
            Session = GetComponent<GameSession>();
        }

        public override void OnNetworkSpawn()
        {
            Phase.OnValueChanged += OnPhaseValueChanged;
            if (IsServer)
            {
                Register(new LobbyState());
                Register(new StartingState());
                Register(new RoleRevealState());
                Register(new GameplayState());
                Register(new DiscussionState());
                Register(new VotingState());
                Register(new ResultState());
                // Lobby's Enter runs directly here rather than through ChangeState, so no phase
                // change is logged and PhaseEndsAt stays 0.
                _state = _states[MatchPhase.Lobby];
                _state.Enter();
            }
            // Raised here so listeners learn the phase present at spawn, because the subscription
            // above only reports later changes.
            PhaseChanged?.Invoke(Phase.Value);
        }

        public override void OnNetworkDespawn()
        {
            // Unsubscribes so that a despawned instance stops raising PhaseChanged.
            Phase.OnValueChanged -= OnPhaseValueChanged;
        }

        void Register(MatchState s)
        {
            // States reach the session and config only through this back reference.
            s.Machine = this;
            _states[s.Phase] = s;
        }

        void OnPhaseValueChanged(MatchPhase previous, MatchPhase current)
        {
            PhaseChanged?.Invoke(current);
        }

        void Update()
        {
            // Only the server drives states; _state is null until the server has spawned.
            if (IsServer && IsSpawned) _state?.Tick();
        }

        /// <summary>
        /// Steps run in a fixed order: the old state's Exit, then the timer and message, then
        /// Phase, and the new state's Enter last. Because of this, Enter already sees Current equal
        /// to next and may chain another ChangeState. A duration of 10 at network time 100 sets
        /// PhaseEndsAt to 110; a duration of 0 or less leaves the phase untimed.
        /// </summary>
        internal void ChangeState(MatchPhase next, float duration, string message = null)
        {
            // Falls back to Lobby only for the log line, in case no state is set yet.
            var old = _state?.Phase ?? MatchPhase.Lobby;
            _state?.Exit();
            _state = _states[next];
            PhaseEndsAt.Value = duration > 0 ? NetClock.Now + duration : 0;
            if (message != null) PhaseMessage.Value = new FixedString128Bytes(message);
            Phase.Value = next;
            QaLog.Info("PHASE", $"{old} -> {next}{(message != null ? " (" + message + ")" : "")}");
            _state.Enter();
        }

        /// <summary>
        /// False for untimed phases; with PhaseEndsAt at 110, it is true from network time 110
        /// onward.
        /// </summary>
        internal bool TimeUp => PhaseEndsAt.Value > 0 && NetClock.Now >= PhaseEndsAt.Value;

        // ---------------------------------------------------------------- events

        public bool ServerTryStart(out string reason)
        {
            // Checks run in order and the first failure fills reason; success starts the Starting
            // countdown. With minPlayers 4 and three players connected, the count check fails
            // before readiness is ever looked at.
            reason = null;
            if (Current != MatchPhase.Lobby)
            {
                reason = "A round is already running.";
                return false;
            }
            if (Session.Registry.CountConnected() < Config.minPlayers)
            {
                reason = $"Need at least {Config.minPlayers} players.";
                return false;
            }
            // Everyone (except the host, who decides) must be ready.
            foreach (var rec in Session.Registry.All)
            {
                // Disconnected records and the host are skipped, so the host's own Ready flag
                // never blocks a start.
                if (rec.Connected && !rec.IsHost && !rec.Ready)
                {
                    reason = "Not everyone is ready.";
                    return false;
                }
            }
            ChangeState(MatchPhase.Starting, Config.startingCountdown, "Round starting");
            return true;
        }

        /// <summary>
        /// Rejections come in a fixed order: phase, whether the caller can act, meetings left,
        /// charge time, then distance. The distance check only applies when
        /// EmergencyButton.Instance is set.
        /// </summary>
        public bool ServerTryEmergencyMeeting(ServerPlayer rec, out string reason)
        {
            reason = null;
            if (Current != MatchPhase.Gameplay) { reason = "Meetings can only be called during the round."; return false; }
            if (!rec.CanAct) { reason = "You are not in this round."; return false; }
            if (rec.MeetingsLeft <= 0) { reason = "You already used your emergency meeting."; return false; }
            var elapsed = NetClock.Now - GameplayStartedAt.Value;
            // With an unlock delay of 20 seconds, a call made 15 seconds after Gameplay began is
            // refused.
            if (elapsed < Config.emergencyMeetingUnlockDelay) { reason = "The emergency button is still charging."; return false; }
            var button = EmergencyButton.Instance;
            if (button != null && !Session.IsInRange(rec, button.Position, Config.interactRange))
            { reason = "Get closer to the emergency button."; return false; }

            // The meeting is spent before BeginDiscussion, which cannot bail out here because the
            // phase was already checked as Gameplay.
            rec.MeetingsLeft--;
            BeginDiscussion(DiscussionTrigger.EmergencyMeeting, $"{rec.Name} called an emergency meeting!");
            return true;
        }

        /// <summary>
        /// Does nothing outside Gameplay, so once one caller has switched to Discussion, any later
        /// caller is ignored.
        /// </summary>
        public void BeginDiscussion(DiscussionTrigger trigger, string message)
        {
            if (Current != MatchPhase.Gameplay) return;
            LastTrigger.Value = trigger;
            ChangeState(MatchPhase.Discussion, Config.discussion, message);
        }

        public void ServerEndDiscussionEarly()
        {
            // Also reached from DiscussionState's CheckSkip once every eligible player wants to
            // skip.
            if (Current == MatchPhase.Discussion)
                ChangeState(MatchPhase.Voting, Config.voting, "Vote for the Liar");
        }

        public void ServerEndVotingEarly()
        {
            // The voting state counts the votes before moving on to Result.
            if (Current == MatchPhase.Voting)
                ((VotingState)_states[MatchPhase.Voting]).Conclude();
        }

        /// <summary>
        /// Re-checks early endings because a departure shrinks the set of eligible players. With
        /// four able players and three skip requests, the fourth player leaving makes it three of
        /// three and ends Discussion; in Voting, the vote ends once every remaining eligible voter
        /// has voted.
        /// </summary>
        public void ServerOnPlayerDisconnected(ServerPlayer rec)
        {
            if (Current == MatchPhase.Discussion)
                ((DiscussionState)_states[Current]).CheckSkip();

            if (Current == MatchPhase.Voting && Session.Voting.AllEligibleVoted())
                ServerEndVotingEarly();
        }

        // ---------------------------------------------------- round-end conditions

        /// <summary>Abort the round cleanly if the game can no longer be played.</summary>
        internal bool CheckAbandonment()
        {
            // A single pass over participants finds the liar, counts the connected ones and keeps
            // the latest disconnect time; non-participants never affect the outcome. It returns
            // true after FinishRound so the calling Tick stops, since the phase is already Result.
            var now = NetClock.Now;
            var grace = Config.reconnectGrace;
            ServerPlayer liar = null;
            var connectedParticipants = 0;
            var lastDisconnectAt = 0d;
            foreach (var rec in Session.Registry.All)
            {
                if (!rec.Participant) continue;
                if (rec.Role == RoleType.Liar) liar = rec;
                if (rec.Connected) connectedParticipants++;
                else lastDisconnectAt = Math.Max(lastDisconnectAt, rec.DisconnectedAt);
            }
            // With no connected participant left, the round ends at once, without waiting for the
            // grace period.
            if (connectedParticipants == 0)
            {
                FinishRound(Winner.None, EndReason.NotEnoughPlayers, null);
                return true;
            }
            // The liar left and stayed gone past the reconnect grace.
            if (liar != null && !liar.Connected && now - liar.DisconnectedAt > grace)
            {
                // With a grace of 30 and the liar gone at time 100, citizens win once more than 30
                // seconds have passed, for example at 131, in whichever phase is ticking.
                FinishRound(Winner.Citizens, EndReason.LiarDisconnected, null);
                return true;
            }
            // Fewer than two players left: abort only once the reconnect grace has run out.
            if (connectedParticipants < 2 && lastDisconnectAt > 0 && now - lastDisconnectAt > grace)
            {
                // A lastDisconnectAt above 0 means some participant did leave; with a grace of 30
                // and the latest departure at 100, the abort comes once now passes 130. A lone
                // participant who never disconnected does not trigger it.
                FinishRound(Winner.None, EndReason.NotEnoughPlayers, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scores the round, records the result and moves to Result; ejected is null when nobody
        /// was voted out.
        /// </summary>
        internal void FinishRound(Winner winner, EndReason reason, ServerPlayer ejected)
        {
            var liar = Session.Roles.ServerLiar;
            var cfg = Config;

            foreach (var rec in Session.Registry.All)
            {
                if (!rec.Participant) continue;
                // Each participant banks their round coins plus bonuses. For example, a citizen
                // with 5 coins on a citizen win who also voted for the liar gains 5 +
                // citizenWinBonus + correctVoteBonus. The correct-vote bonus is paid whoever wins.
                var coins = rec.RoundCoins;
                if (winner == Winner.Citizens && rec.Role == RoleType.Citizen) coins += cfg.citizenWinBonus;
                if (winner == Winner.Liar && rec.Role == RoleType.Liar) coins += cfg.liarWinBonus;
                if (liar != null && rec.Role == RoleType.Citizen && Session.Voting.ServerVotedFor(rec, liar))
                    coins += cfg.correctVoteBonus;
                rec.Score += coins;
            }

            // The ejected player is marked dead before the roster sync below, so clients see the
            // change.
            if (ejected != null) ejected.Alive = false;

            LastResult.Value = new RoundResult
            {
                RoundNumber = Round.Value,
                Winner = winner,
                Reason = reason,
                LiarClientId = liar != null ? liar.ClientId : ulong.MaxValue,
                LiarName = new FixedString32Bytes(liar?.Name ?? "?"),
                HasEjected = ejected != null,
                EjectedClientId = ejected != null ? ejected.ClientId : ulong.MaxValue,
                EjectedName = new FixedString32Bytes(ejected?.Name ?? ""),
            };

            // Pushes the new scores and alive flags to clients.
            Session.SyncRoster();
            CompletedRounds++;
            QaLog.Info("RESULT", $"round={Round.Value} winner={winner} reason={reason} liar={liar?.Name} ejected={ejected?.Name ?? "none"}");
            var verdict = winner == Winner.Citizens ? "CITIZENS WIN"
                        : winner == Winner.Liar ? "LIAR SURVIVES" : "ROUND ABORTED";
            // The verdict text becomes the Result phase's message.
            ChangeState(MatchPhase.Result, cfg.result, verdict);
        }
    }

    /// <summary>
    /// Base class for one phase. ChangeState calls Exit on the old state and then Enter on the new
    /// one, and Update calls Tick each server frame while the state is current. Machine is set by
    /// Register before any of these run.
    /// </summary>
    abstract class MatchState
    {
        public MatchStateMachine Machine;
        public abstract MatchPhase Phase { get; }
        protected GameSession S => Machine.Session;
        protected GameConfig Cfg => Machine.Config;
        public virtual void Enter() { }
        public virtual void Tick() { }
        public virtual void Exit() { }
    }

    class LobbyState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.Lobby;

        /// <summary>
        /// Resets for a new round: records of disconnected players are dropped for good and
        /// per-round flags are cleared. Score is left alone, so totals carry over between rounds.
        /// </summary>
        public override void Enter()
        {
            var reg = S.Registry;
            reg.RemoveAll(p => !p.Connected);
            foreach (var rec in reg.All)
            {
                rec.Ready = false;
                rec.Participant = true;
                rec.Alive = true;
                rec.Role = RoleType.None;
                rec.HasVoted = false;
                rec.WantsSkip = false;
                rec.RoundCoins = 0;
            }
            S.Roles.ServerClearAll();
            S.Tasks.ServerReset();
            S.Sabotage.ServerReset();
            S.Events.ServerReset();
            S.Voting.ServerReset();
            S.SyncRoster();

            // -rounds N: once that many rounds have finished, close the room and quit
            // instead of starting another round.
            var rounds = CommandLineArgs.GetInt("-rounds", 0);
            // With -rounds 3, the Lobby entry after the third finished round ends up here; a value
            // of 0 or a missing argument never quits.
            if (rounds > 0 && Machine.CompletedRounds >= rounds)
            {
                QaLog.Info("QA", $"Completed {Machine.CompletedRounds} rounds, closing room.");
                ConnectionService.Instance.Leave();
                QaDirector.QuitSoon(3f);
            }
        }

        public override void Tick()
        {
            // With -autostart 4, the server tries to start every frame once four players are
            // connected. ServerTryStart still requires readiness, and its reason is discarded, so
            // it simply retries.
            var auto = CommandLineArgs.GetInt("-autostart", 0);
            if (auto > 0 && S.Registry.CountConnected() >= auto && Machine.Current == MatchPhase.Lobby)
                Machine.ServerTryStart(out _);
        }
    }

    class StartingState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.Starting;
        public override void Tick()
        {
            // Checked every frame of the countdown: dropping below minPlayers cancels back to an
            // untimed Lobby, which runs Lobby's reset again.
            if (S.Registry.CountConnected() < Cfg.minPlayers)
            {
                S.ToastAll("Not enough players. Back to lobby.", ToastStyle.Warning);
                Machine.ChangeState(MatchPhase.Lobby, 0f, "Waiting for players");
                return;
            }
            if (Machine.TimeUp) Machine.ChangeState(MatchPhase.RoleReveal, Cfg.roleReveal);
        }
    }

    class RoleRevealState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.RoleReveal;

        /// <summary>
        /// Starts the round: bumps Round, makes exactly the connected players participants with
        /// full meeting counts, then assigns roles and tasks to that same list and moves everyone
        /// to spawn points.
        /// </summary>
        public override void Enter()
        {
            Machine.Round.Value++;
            // Where returns a new list, so this set is fixed before the flags below change.
            var participants = S.Registry.Where(p => p.Connected);
            foreach (var rec in S.Registry.All)
            {
                // Records that are disconnected at this point sit the round out.
                rec.Participant = rec.Connected;
                rec.Alive = rec.Connected;
                rec.MeetingsLeft = Cfg.emergencyMeetingsPerPlayer;
                rec.RoundCoins = 0;
                rec.HasVoted = false;
                rec.WantsSkip = false;
            }
            S.Roles.ServerAssign(participants);
            S.Tasks.ServerAssign(participants);
            S.Sabotage.ServerBeginRound();
            S.Voting.ServerReset();
            S.SyncRoster();
            S.TeleportToSpawns();
        }

        public override void Tick()
        {
            // Abandonment is checked first; when it ends the round, the timer is not examined.
            if (Machine.CheckAbandonment()) return;
            if (Machine.TimeUp)
                Machine.ChangeState(MatchPhase.Gameplay, Cfg.gameplay, "Complete tasks. Find the Liar.");
        }
    }

    class GameplayState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.Gameplay;

        public override void Enter()
        {
            Machine.GameplayStartedAt.Value = NetClock.Now;
            S.Events.ServerBeginRound();
        }

        public override void Tick()
        {
            // Sabotage and events only tick while the round is still live.
            if (Machine.CheckAbandonment()) return;
            S.Sabotage.ServerTick();
            S.Events.ServerTick();
            if (Machine.TimeUp)
                Machine.BeginDiscussion(DiscussionTrigger.TimeUp, "Time's up! Who was acting suspicious?");
        }

        /// <summary>
        /// Runs on every way out of Gameplay, whether by timer, meeting or abandonment, since all
        /// of them go through ChangeState.
        /// </summary>
        public override void Exit()
        {
            S.Sabotage.ServerEndGameplay();
            S.Events.ServerEndGameplay();
        }
    }

    class DiscussionState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.Discussion;

        public override void Enter()
        {
            // Skip requests from an earlier discussion must not carry over into this one.
            foreach (var rec in S.Registry.All) rec.WantsSkip = false;
            S.SyncRoster();
            S.TeleportToSpawns();
        }

        public override void Tick()
        {
            if (Machine.CheckAbandonment()) return;
            if (Machine.TimeUp)
                Machine.ChangeState(MatchPhase.Voting, Cfg.voting, "Vote for the Liar");
        }

        /// <summary>
        /// Ends the discussion early only when every player who can act wants to skip; for example,
        /// 3 of 3 ends it but 2 of 3 does not. With no eligible players, it does nothing.
        /// </summary>
        public void CheckSkip()
        {
            var eligible = 0; var skips = 0;
            foreach (var rec in S.Registry.All)
            {
                if (!rec.CanAct) continue;
                eligible++;
                if (rec.WantsSkip) skips++;
            }
            if (eligible > 0 && skips >= eligible)
                Machine.ServerEndDiscussionEarly();
        }
    }

    class VotingState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.Voting;
        /// <summary>
        /// Guards Conclude against running twice, because both the timer and ServerEndVotingEarly
        /// reach it; it is reset on Enter.
        /// </summary>
        bool _concluded;

        public override void Enter()
        {
            _concluded = false;
            S.Voting.ServerBeginVoting();
        }

        public override void Tick()
        {
            if (Machine.CheckAbandonment()) return;
            if (Machine.TimeUp) Conclude();
        }

        public void Conclude()
        {
            if (_concluded) return;
            _concluded = true;

            // A null EjectedKey means nobody was ejected; otherwise the record is found by key,
            // even if that player has since disconnected.
            var tally = S.Voting.ServerTallyAndReveal();
            var ejected = tally.EjectedKey != null ? S.Registry.ByKey(tally.EjectedKey) : null;

            // No ejection counts as a liar win, with reason NoMajority.
            if (ejected == null)
            {
                Machine.FinishRound(Winner.Liar, EndReason.NoMajority, null);
                return;
            }

            if (ejected.Role == RoleType.Liar)
                Machine.FinishRound(Winner.Citizens, EndReason.LiarVotedOut, ejected);
            else
                Machine.FinishRound(Winner.Liar, EndReason.InnocentVotedOut, ejected);
        }
    }

    class ResultState : MatchState
    {
        public override MatchPhase Phase => MatchPhase.Result;

        public override void Enter()
        {
            // Roles are revealed to everyone only once the round is over.
            S.Roles.ServerRevealAll();
        }

        public override void Tick()
        {
            // Lobby is entered untimed and leaves only through ServerTryStart.
            if (Machine.TimeUp) Machine.ChangeState(MatchPhase.Lobby, 0f, "Next round: get ready!");
        }
    }
}
