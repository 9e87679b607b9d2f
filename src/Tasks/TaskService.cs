using System.Collections.Generic;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Interaction;
using LastLie.Map;
using LastLie.Utilities;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Tasks
{
    /// <summary>
    /// shared task progress: the server hands out each player's private task
    /// checklist and counts completed steps. everyone sees percent complete, only
    /// a player sees their own list. checklists form the server only.
    /// </summary>
    public partial class TaskService : NetworkBehaviour
    {
        /// <summary>
        /// Counts only citizens' steps; a liar's faked steps never move it, so it reaches
        /// TotalSteps only through real work.
        /// </summary>
        public readonly NetworkVariable<int> CompletedSteps = new NetworkVariable<int>();
        public readonly NetworkVariable<int> TotalSteps = new NetworkVariable<int>();

        /// <summary>scales the coins awarded for finished tasks.</summary>
        public int CoinMultiplier { get; set; } = 1;

        /// <summary>this client's private task list (display only).</summary>
        public readonly List<LocalTask> LocalTasks = new List<LocalTask>();

        /// <summary>
        /// Client-side mirror of one assignment slot. Step is the index of the next unfinished
        /// step, so it equals steps.Length once the task is done.
        /// </summary>
        public struct LocalTask
        {
            public int TaskIndex;
            public int Step;
            /// <summary>
            /// Reads the database on every access; TaskIndex must stay a valid index into
            /// GameDatabase.Instance.tasks on this client.
            /// </summary>
            public TaskDefinition Def => GameDatabase.Instance.tasks[TaskIndex];
            public bool Done => Step >= Def.steps.Length;
        }

        public static event System.Action LocalTasksChanged;
        /// <summary>fired when one of this client's steps registers its result
        /// (task done, progress, or lucky sabotage glitch) with any coins earned.</summary>
        public static event System.Action<string, StepResult, int> LocalStepFeedback;

        private class Assignment
        {
            public int[] Tasks;
            public int[] Steps;
        }
        /// <summary>
        /// Keyed by player Key rather than client id, so a checklist survives a reconnect and
        /// ServerResend can push it again.
        /// </summary>
        private readonly Dictionary<string, Assignment> _assignments =
            new Dictionary<string, Assignment>();

        private readonly HoldTracker _holds = new HoldTracker();

        /// <summary>stations a liar corrupted: the next task step that touches one
        /// fails (lucky - shows as a glitch).</summary>
        private readonly HashSet<string> _corrupted = new HashSet<string>();

        private GameSession _session;

        private void Awake()
        {
            _session = GetComponent<GameSession>();
        }

        public override void OnNetworkDespawn()
        {
            LocalTasks.Clear();
            LocalTasksChanged?.Invoke();
        }

        // ---- shared read-only views ----------------------------------------

        public float Progress01 =>
            TotalSteps.Value > 0 ? (float)CompletedSteps.Value / TotalSteps.Value : 0f;

        /// <summary>the first un-finished step of this client's next task at the
        /// given station, if any.</summary>
        public bool LocalStepAt(string stationKey, out LocalTask task, out TaskStep step)
        {
            // Tasks are scanned in list order, so when two unfinished tasks wait at the same
            // station the earlier one wins. The server loop in CompleteStepRpc uses the same rule,
            // which keeps the prompt and the validation on the same task.
            foreach (var t in LocalTasks)
            {
                if (t.Done) continue;
                var s = t.Def.steps[t.Step];
                if (s.stationKey == stationKey)
                {
                    task = t;
                    step = s;
                    return true;
                }
            }
            task = default;
            step = null;
            return false;
        }

        // ---- client -> server: requests ------------------------------------

        /// <summary>
        /// starts the hold. send this when a task prompt panel opens.
        /// </summary>
        public void RequestBegin(string stationKey)
        {
            BeginStepRpc(stationKey);
        }

        public void RequestComplete(string stationKey)
        {
            CompleteStepRpc(stationKey);
        }

        [Rpc(SendTo.Server)]
        private void BeginStepRpc(FixedString32Bytes stationKey, RpcParams rpcParams = default)
        {
            // Only records the start time; nothing is checked here. The elapsed hold is judged
            // later, in CompleteStepRpc.
            _holds.Begin(rpcParams.Receive.SenderClientId, stationKey.ToString(), NetClock.Now);
        }

        [Rpc(SendTo.Server)]
        private void CompleteStepRpc(FixedString32Bytes stationKeyFs, RpcParams rpcParams = default)
        {
            ulong clientId = rpcParams.Receive.SenderClientId;
            string stationKey = stationKeyFs.ToString();
            ServerPlayer p = _session.Registry.ByClient(clientId);
            var db = GameDatabase.Instance;

            // The checks run cheapest first, and each rejection returns before any state changes.
            // This keeps a rejected request from using up a hold or a corruption.
            if (p == null || !p.CanAct) { QaLog.Rejected("TASK", $"client {clientId} cannot act"); return; }
            if (_session.Match.Current != MatchPhase.Gameplay) { QaLog.Rejected("TASK", $"{p.Name} wrong phase"); return; }
            if (!_assignments.TryGetValue(p.Key, out Assignment a)) { QaLog.Rejected("TASK", $"{p.Name} has no tasks"); return; }

            // find which of this player's tasks is mid-way at this station
            int taskIdx = -1;
            // Skips tasks whose step index is already past the end, so a finished task can never
            // match a station again.
            for (int i = 0; i < a.Tasks.Length; i++)
            {
                TaskDefinition t = db.tasks[a.Tasks[i]];
                if (a.Steps[i] < t.steps.Length && t.steps[a.Steps[i]].stationKey == stationKey)
                {
                    taskIdx = i;
                    break;
                }
            }
            if (taskIdx < 0) { QaLog.Rejected("TASK", $"{p.Name} has no step at {stationKey}"); return; }

            TaskDefinition def = db.tasks[a.Tasks[taskIdx]];
            TaskStep step = def.steps[a.Steps[taskIdx]];
            // step holds can differ per step in a multi-step task, so validate
            // against this specific step's hold time, not the whole task's.
            if (!_holds.Validate(clientId, stationKey, step.holdSeconds, NetClock.Now))
            {
                QaLog.Rejected("TASK", $"{p.Name} completed {stationKey} too fast");
                return;
            }

            TaskStation s = TaskStation.Find(stationKey);
            // A missing station is rejected the same way as being out of range, so a key that
            // exists in no scene cannot complete a step.
            if (s == null || !_session.IsInRange(p, s.Position, _session.Config.interactRange))
            {
                QaLog.Rejected("TASK", $"{p.Name} too far from {stationKey}");
                return;
            }

            // The liar advances their own checklist so it looks normal, but never adds to the
            // shared count or earns coins.
            bool liarFake = p.Role == RoleType.Liar;

            // lucky sabotage hit: touching a corrupted station fails this step
            // (shown as a glitch)
            if (!liarFake && _corrupted.Remove(stationKey))
            {
                StepFeedbackRpc(stationKeyFs, StepResult.Glitched, 0, RpcTarget.Single(clientId, RpcTargetUse.Temp));
                QaLog.Info("TASK", $"{p.Name} hit a fake task at {stationKey}");
                return;
            }

            // The step counter moves before the coin check, so taskDone becomes true exactly on
            // the final step, e.g. 3 -> 3 of 3.
            a.Steps[taskIdx]++;
            bool taskDone = a.Steps[taskIdx] >= def.steps.Length;

            int earned = 0;
            if (!liarFake)
            {
                CompletedSteps.Value++;
                if (taskDone)
                {
                    // Coins are paid once per task, not per step. For example, a reward of 5 with
                    // the multiplier at 2 pays 10.
                    earned = def.coinReward * CoinMultiplier;
                    p.RoundCoins += earned;
                }
            }

            ServerResend(p);
            StepFeedbackRpc(stationKeyFs,
                taskDone ? StepResult.TaskDone : StepResult.Step, earned,
                RpcTarget.Single(clientId, RpcTargetUse.Temp));
            QaLog.Info("TASK", $"{p.Name} {(liarFake ? "faked" : "did")} {def.id} step {a.Steps[taskIdx]}/{def.steps.Length} ({CompletedSteps.Value}/{TotalSteps.Value})");

            // auto discussion once every real task is done
            if (!liarFake && TotalSteps.Value > 0 && CompletedSteps.Value >= TotalSteps.Value)
                _session.Match.BeginDiscussion(DiscussionTrigger.AllTasksDone, "All tasks complete! Now find the Liar.");
        }

        // ---- server: assignment ---------------------------------------------

        /// <summary>
        /// hands every connected player a private task list; citizens count toward
        /// the shared progress bar, the liar's tasks are always faked.
        /// </summary>
        public void ServerAssign(List<ServerPlayer> participants)
        {
            _assignments.Clear();
            // The multiplier goes back to 1 on every assignment, so a boost from an earlier round
            // never carries over.
            CoinMultiplier = 1;
            var db = GameDatabase.Instance;
            int total = 0;
            // no station stays corrupted when a fresh round starts: carrying
            // fakes from an aborted or finished round across reset feels arbitrary.
            _corrupted.Clear();
            _holds.Clear();
            foreach (var p in participants)
            {
                int[] tasks = TaskAssigner.Assign(
                    db.tasks.Length, _session.Config.tasksPerPlayer, _session.Rng);
                var a = new Assignment { Tasks = tasks, Steps = new int[tasks.Length] };
                _assignments[p.Key] = a;
                // Only citizen tasks add to the total; counting the liar's would make 100%
                // unreachable.
                if (p.Role == RoleType.Citizen)
                {
                    foreach (int t in tasks) total += db.tasks[t].steps.Length;
                }
                ServerResend(p);
            }
            // These are set after the loop, so the total already includes every citizen's steps
            // when clients see it.
            CompletedSteps.Value = 0;
            TotalSteps.Value = total;
        }

        public void ServerReset()
        {
            _assignments.Clear();
            _holds.Clear();
            CoinMultiplier = 1;
            // fakes don't carry into the next round either
            _corrupted.Clear();
            CompletedSteps.Value = 0;
            TotalSteps.Value = 0;
            // Goes to every client because assignments are already cleared and ServerResend would
            // send nothing.
            ClearTasksRpc();
        }

        /// <summary>sends the player's current checklist to their client only.</summary>
        public void ServerResend(ServerPlayer p)
        {
            // Disconnected players are skipped. Their assignment is kept and can be sent again
            // later.
            if (!p.Connected || !_assignments.TryGetValue(p.Key, out Assignment a)) return;
            SyncTasksRpc(a.Tasks, a.Steps, RpcTarget.Single(p.ClientId, RpcTargetUse.Temp));
        }

        /// <summary>liar ability: the next task step at this station fails.</summary>
        public bool ServerCorrupt(string stationKey) => _corrupted.Add(stationKey);
        public bool ServerIsCorrupted(string stationKey) => _corrupted.Contains(stationKey);

        // ---- server -> client: private checklist ---------------------------

        [Rpc(SendTo.SpecifiedInParams)]
        private void SyncTasksRpc(int[] tasks, int[] steps, RpcParams rpcParams)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            LocalTasks.Clear();
            // Stops at the shorter array, so a length mismatch cuts the list short instead of
            // throwing.
            for (int i = 0; i < tasks.Length && i < steps.Length; i++)
            {
                LocalTasks.Add(new LocalTask { TaskIndex = tasks[i], Step = steps[i] });
            }
            QaLog.Info("TASK", $"Local task list synced ({LocalTasks.Count} tasks)");
            LocalTasksChanged?.Invoke();
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void ClearTasksRpc(RpcParams rpcParams = default)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            LocalTasks.Clear();
            LocalTasksChanged?.Invoke();
        }
    }
}
