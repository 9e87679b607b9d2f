using System;
using System.Collections.Generic;
using LastLie.Roles;
using LastLie.Voting;
using Xunit;

namespace LastLie.Tests
{
    public class VoteTallyTests
    {
        // Each ballot comes from its own voter; null and VoteTally.Skip are skips.
        [Theory]
        [InlineData(null, 0)]                                              // no votes
        [InlineData("A", 0, "A")]                                          // one vote ejects
        [InlineData(null, 0, "A", "B")]                                    // tie at the top
        [InlineData("A", 0, "A", "A", "A", "B", "B", "C", "C")]            // tie below the top is no tie
        [InlineData("C", 0, "A", "A", "B", "B", "C", "C", "C")]            // higher count clears an earlier tie
        [InlineData(null, 0, "C", "C", "A", "A", "A", "B", "B", "B")]      // tie above an earlier leader
        [InlineData(null, 3, "A", "A", "A", VoteTally.Skip, VoteTally.Skip, VoteTally.Skip)] // equal to skips
        [InlineData("A", 2, "A", "A", "A", VoteTally.Skip, VoteTally.Skip)]
        [InlineData(null, 2, "A", null, null)]                             // null ballot is a skip
        [InlineData(null, 1, VoteTally.Skip)]
        public void Ejects_only_unique_top_strictly_above_skips(string ejected, int skips, params string[] ballots)
        {
            var votes = new Dictionary<string, string>();
            for (int i = 0; i < ballots.Length; i++) votes["v" + i] = ballots[i];

            var outcome = VoteTally.Tally(votes);

            Assert.Equal(ejected, outcome.EjectedKey);
            Assert.Equal(skips, outcome.SkipCount);
            Assert.False(outcome.Counts.ContainsKey(VoteTally.Skip));
        }

        [Fact]
        public void Counts_votes_per_target()
        {
            var outcome = VoteTally.Tally(new Dictionary<string, string>
                { ["a"] = "B", ["b"] = "A", ["c"] = "B", ["d"] = null });
            Assert.Equal(2, outcome.Counts["B"]);
            Assert.Equal(1, outcome.Counts["A"]);
            Assert.Equal(2, outcome.Counts.Count);
        }
    }

    public class RoleAssignerTests
    {
        [Fact]
        public void No_players_throws()
        {
            Assert.Throws<ArgumentException>(() => RoleAssigner.PickLiar(null, null, new Random(1)));
            Assert.Throws<ArgumentException>(() => RoleAssigner.PickLiar(new string[0], null, new Random(1)));
        }

        [Theory]
        [InlineData("A", "A")]            // lone player is Liar again
        [InlineData("A", "A", "A")]       // every key is the previous liar: fall back to all
        public void Falls_back_when_nobody_else_is_eligible(string previous, params string[] keys)
        {
            Assert.Equal(previous, RoleAssigner.PickLiar(keys, previous, new Random(7)));
        }

        [Theory]
        [InlineData("B", "A", "C")]
        [InlineData(null, "A", "B", "C")]
        public void Never_repeats_previous_liar_and_reaches_every_other_player(string previous, params string[] expected)
        {
            var keys = new[] { "A", "B", "C" };
            var seen = new HashSet<string>();
            for (int seed = 0; seed < 200; seed++) seen.Add(RoleAssigner.PickLiar(keys, previous, new Random(seed)));
            Assert.Equal(new HashSet<string>(expected), seen);
        }
    }
}
