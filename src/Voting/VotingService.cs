/*
 * Collects one ballot per player on the server, decides whether anyone is ejected, and broadcasts
 * the result to every client. VoteTally is the pure counting step, and VotingService owns the live
 * ballot box, keyed by stable player key. Client requests arrive as server RPCs and are checked
 * against the current match phase and the player registry before being recorded. The expected
 * order is ServerReset per match, ServerBeginVoting per round, incoming votes, then
 * ServerTallyAndReveal. The tally freezes a copy of the ballot and sends clients parallel arrays
 * of client ids, with ulong.MaxValue meaning skip.
 */
using System;
using System.Collections.Generic;
using LastLie.Data;
using Unity.Netcode;

namespace LastLie.Voting
{
    /// <summary>
    /// Pure tally logic. No plurality by default: the top count must be UNIQUE and STRICTLY GREATER than
    /// skips, otherwise no one is ejected.
    /// </summary>
    public static class VoteTally
    {
        /// <summary>
        /// Sentinel vote value for a skip; a null vote value is counted as a skip as well.
        /// </summary>
        public const string Skip = "__skip__";

        public struct Outcome
        {
            public string EjectedKey;          // null if nobody ejected
            public int SkipCount;
            public Dictionary<string, int> Counts;
        }

        /// <summary>
        /// Example: A→X, B→X, C→Y, D→skip gives X=2, Y=1 and 1 skip, so X is ejected. With X=2, Y=2
        /// it is a tie and nobody is ejected. An empty ballot leaves top null, so nobody is
        /// ejected.
        /// </summary>
        public static Outcome Tally(IReadOnlyDictionary<string, string> votes)
        {
            var counts = new Dictionary<string, int>();
            int skips = 0;
            foreach (var kv in votes)
            {
                if (kv.Value == null || kv.Value == Skip) { skips++; continue; }
                counts.TryGetValue(kv.Value, out int c);
                counts[kv.Value] = c + 1;
            }

            string top = null;
            int topCount = 0;
            bool tie = false;
            foreach (var kv in counts)
            {
                // A new higher count clears the tie flag, so a tie among lower counts never blocks
                // the leader. For example, Y=1 then Z=1 sets tie, and a later X=2 resets it.
                if (kv.Value > topCount) { top = kv.Key; topCount = kv.Value; tie = false; }
                else if (kv.Value == topCount) { tie = true; }
            }

            // Skips must be strictly beaten: 2 votes against 2 skips ejects nobody.
            bool ejected = top != null && !tie && topCount > skips;
            return new Outcome
            {
                EjectedKey = ejected ? top : null,
                SkipCount = skips,
                Counts = counts
            };
        }
    }
}

namespace LastLie.Voting
{
    /// <summary>
    /// Server-authoritative voting. One vote per connection, validated by stable player key against the
    /// CURRENT server state, so vote spam / duplicate clicks / late votes / self-votes are all rejected.
    /// </summary>
    public class VotingService : NetworkBehaviour
    {
        /// <summary>
        /// Voters and Targets are parallel arrays, so the same index pairs a voter with their
        /// choice.
        /// </summary>
        public struct VoteReveal
        {
            public ulong[] Voters;     // clientId of each voter
            public ulong[] Targets;    // clientId of target, or ulong.MaxValue for skip
            public int SkipCount;
        }

        /// <summary>
        /// These events are static, so subscribers hear every instance without holding a reference
        /// to the service.
        /// </summary>
        public static event Action<VoteReveal> VotesRevealed;
        public static event Action VoteCast;
        /// <summary>
        /// Set only through RevealRpc on receiving clients, and cleared on despawn.
        /// </summary>
        public VoteReveal LastReveal { get; private set; }

        // key -> voted-for key (or VoteTally.Skip)
        private readonly Dictionary<string, string> _votes = new Dictionary<string, string>();
        // Retained copy of the revealed ballot. Unlike _votes (cleared at voting start) this survives until
        // the next match is reset.
        private readonly Dictionary<string, string> _finalVotes = new Dictionary<string, string>();

        private Gameplay.GameSession _session;

        private void Awake()
        {
            // Requires a GameSession component on the same GameObject; every other member
            // dereferences _session.
            _session = GetComponent<Gameplay.GameSession>();
        }

        public override void OnNetworkDespawn()
        {
            LastReveal = default;
        }

        public void CastVote(ulong targetClientId) => CastVoteRpc(targetClientId, false);
        public void CastSkip() => CastVoteRpc(ulong.MaxValue, true);

        public void RequestSkipDiscussion() => SkipDiscussionRpc();

        public void ServerReset()
        {
            _votes.Clear();
            _finalVotes.Clear();
            foreach (var p in _session.Registry.All)
            {
                p.HasVoted = false;
                p.WantsSkip = false;
            }
        }

        /// <summary>
        /// Clears only the live ballot. _finalVotes keeps the previous round until ServerReset, and
        /// WantsSkip flags are not touched here.
        /// </summary>
        public void ServerBeginVoting()
        {
            _votes.Clear();
            foreach (var p in _session.Registry.All) p.HasVoted = false;
            _session.SyncRoster();
        }

        /// <summary>True once every eligible voter has cast a ballot (used to end voting early).</summary>
        public bool AllEligibleVoted()
        {
            int eligible = 0;
            foreach (var p in _session.Registry.All)
            {
                if (!p.CanAct) continue;
                eligible++;
                if (!_votes.ContainsKey(p.Key)) return false;
            }
            // Returns false when nobody can act, so an empty eligible set never ends voting
            // instantly.
            return eligible > 0;
        }

        public bool ServerVotedFor(Gameplay.ServerPlayer voter, Gameplay.ServerPlayer target)
        {
            // Reads the frozen ballot, so this answers only for the most recent tallied round.
            return _finalVotes.TryGetValue(voter.Key, out string v) && v == target.Key;
        }

        public VoteTally.Outcome ServerTallyAndReveal()
        {
            var outcome = VoteTally.Tally(_votes);

            // Freeze a final ballot before _votes is cleared again at the next voting start.
            _finalVotes.Clear();
            // Copied after tallying and before anything else, so later queries see exactly the
            // tallied ballot.
            foreach (var kv in _votes) _finalVotes[kv.Key] = kv.Value;

            var voters = new List<ulong>();
            var targets = new List<ulong>();
            foreach (var kv in _votes)
            {
                var voter = _session.Registry.ByKey(kv.Key);
                // A voter missing from the registry is left out of the reveal but was still
                // counted in the tally above.
                if (voter == null) continue;
                // Both a skip and a target missing from the registry become ulong.MaxValue in the
                // reveal.
                var target = kv.Value == VoteTally.Skip ? null : _session.Registry.ByKey(kv.Value);
                voters.Add(voter.ClientId);
                targets.Add(target != null ? target.ClientId : ulong.MaxValue);
            }

            RevealRpc(voters.ToArray(), targets.ToArray(), outcome.SkipCount);
            Utilities.QaLog.Info("VOTE", $"Tally: {_votes.Count} votes, {outcome.SkipCount} skips, ejected={(outcome.EjectedKey != null ? _session.Registry.ByKey(outcome.EjectedKey)?.Name : "none")}");
            return outcome;
        }

        [Rpc(SendTo.Server)]
        private void CastVoteRpc(ulong targetClientId, bool skip, RpcParams rpcParams = default)
        {
            // The voter is taken from the RPC sender rather than any argument, so a client can
            // only cast its own ballot.
            ulong sender = rpcParams.Receive.SenderClientId;
            var voter = _session.Registry.ByClient(sender);
            if (voter == null)
            {
                Utilities.QaLog.Rejected("VOTE", $"unknown client {sender}");
                return;
            }

            // The checks run in a fixed order: unknown sender, phase, eligibility, duplicate, then
            // target validity. The first failing check is the one that gets logged.
            if (_session.Match.Current != MatchPhase.Voting)
            {
                Utilities.QaLog.Rejected("VOTE", $"{voter.Name} voted outside voting phase");
                return;
            }
            if (!voter.CanAct)
            {
                Utilities.QaLog.Rejected("VOTE", $"{voter.Name} is not eligible");
                return;
            }
            if (_votes.ContainsKey(voter.Key))
            {
                Utilities.QaLog.Rejected("VOTE", $"{voter.Name} tried to vote twice");
                return;
            }

            // When skip is true, targetClientId is ignored entirely.
            string choice = VoteTally.Skip;
            if (!skip)
            {
                var target = _session.Registry.ByClient(targetClientId);
                if (target == null || !target.Participant || !target.Alive)
                {
                    Utilities.QaLog.Rejected("VOTE", $"{voter.Name} voted for invalid target {targetClientId}");
                    return;
                }
                if (target == voter)
                {
                    Utilities.QaLog.Rejected("VOTE", $"{voter.Name} tried to vote for themselves");
                    return;
                }
                choice = target.Key;
            }

            // The vote is recorded and the roster synced before the early-end check, so the final
            // voter's ballot is included when voting closes.
            _votes[voter.Key] = choice;
            voter.HasVoted = true;
            _session.SyncRoster();
            VoteCastRpc();
            Utilities.QaLog.Info("VOTE", $"{voter.Name} voted ({_votes.Count} total)");

            if (AllEligibleVoted()) _session.Match.ServerEndVotingEarly();
        }

        [Rpc(SendTo.Server)]
        private void SkipDiscussionRpc(RpcParams rpcParams = default)
        {
            // Each eligible player can register one skip request per discussion; WantsSkip is
            // cleared only by ServerReset.
            var p = _session.Registry.ByClient(rpcParams.Receive.SenderClientId);
            if (p == null || !p.CanAct) return;
            if (_session.Match.Current != MatchPhase.Discussion) return;
            if (p.WantsSkip) return;

            p.WantsSkip = true;
            _session.SyncRoster();

            int eligible = 0, wants = 0;
            foreach (var q in _session.Registry.All)
            {
                if (!q.CanAct) continue;
                eligible++;
                if (q.WantsSkip) wants++;
            }
            // The requester is counted as eligible, so eligible is at least 1 here. Discussion
            // ends only once every player who can act has asked.
            if (wants >= eligible) _session.Match.ServerEndDiscussionEarly();
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void VoteCastRpc(RpcParams rpcParams = default)
        {
            // Drops any invocation not sent by the server.
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            VoteCast?.Invoke();
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void RevealRpc(ulong[] voters, ulong[] targets, int skipCount, RpcParams rpcParams = default)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            LastReveal = new VoteReveal { Voters = voters, Targets = targets, SkipCount = skipCount };
            VotesRevealed?.Invoke(LastReveal);
        }
    }
}
