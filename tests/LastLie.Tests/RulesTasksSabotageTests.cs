/*
 * Unit tests for three pieces of the round rules: the task assigner, the sabotage cooldown timers
 * and the hold-time tracker. Each test builds a fresh object and feeds it explicit times and
 * seeded Random instances, so the expected results are fixed numbers worked out in the cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LastLie.Data;
using LastLie.Interaction;
using LastLie.Sabotage;
using LastLie.Tasks;
using Xunit;

namespace LastLie.Tests
{
    public class TaskAssignerTests
    {
        [Theory]
        [InlineData(0, 3, 0)]     // no tasks: empty, rng untouched (null)
        [InlineData(10, 3, 3)]
        [InlineData(3, 5, 3)]     // capped at the pool size
        public void Gives_distinct_sorted_tasks_capped_at_pool(int taskCount, int perPlayer, int expectedLength)
        {
            var rng = taskCount <= 0 ? null : new Random(5);
            int[] tasks = TaskAssigner.Assign(taskCount, perPlayer, rng);
            Assert.Equal(expectedLength, tasks.Length);
            Assert.All(tasks, t => Assert.InRange(t, 0, taskCount - 1));
            // Being equal to its own distinct, sorted form means the result has no duplicates and
            // is in ascending order.
            Assert.Equal(tasks.Distinct().OrderBy(t => t), tasks);
        }

        [Fact]
        public void Same_seed_gives_same_set()
        {
            // A fixed seed must give the same set, so the result depends only on the Random passed
            // in.
            Assert.Equal(TaskAssigner.Assign(12, 4, new Random(42)), TaskAssigner.Assign(12, 4, new Random(42)));
        }

        [Fact]
        public void Every_task_can_be_drawn()
        {
            // A shuffle that never leaves an element in place (j < i) would never draw task 0 here.
            var seen = new HashSet<int>();
            // Each of 200 seeds picks one task out of four, and the union must cover all four.
            for (int seed = 0; seed < 200; seed++) seen.UnionWith(TaskAssigner.Assign(4, 1, new Random(seed)));
            Assert.Equal(new[] { 0, 1, 2, 3 }, seen.OrderBy(t => t));
        }
    }

    public class SabotageCooldownsTests
    {
        [Theory]
        [InlineData(SabotageType.Lights, 129.9, false)]   // own 30 s cooldown
        [InlineData(SabotageType.Lights, 130.0, true)]
        [InlineData(SabotageType.DoorLock, 109.9, false)] // shared 10 s cooldown
        [InlineData(SabotageType.DoorLock, 110.0, true)]
        public void Use_starts_own_and_shared_timers(SabotageType type, double now, bool ready)
        {
            var c = new SabotageCooldowns();
            // After Lights is used at 100 with 30 s, Lights is ready at 130 and every other type
            // at 110, from the shared 10 s.
            c.Use(SabotageType.Lights, 100, 30);
            Assert.Equal(ready, c.IsReady(type, now));
            Assert.Equal(type == SabotageType.Lights ? 130.0 : 110.0, c.ReadyAt(type));
        }

        [Fact]
        public void Short_own_cooldown_still_waits_for_shared()
        {
            var c = new SabotageCooldowns();
            // FakeTask's own 5 s ends at 105, but the shared timer runs to 110, so the later of
            // the two applies.
            c.Use(SabotageType.FakeTask, 100, 5);
            Assert.False(c.IsReady(SabotageType.FakeTask, 105));
            Assert.Equal(110.0, c.ReadyAt(SabotageType.FakeTask));
        }

        [Fact]
        public void LockAllUntil_replaces_every_timer()
        {
            var c = new SabotageCooldowns();
            c.Use(SabotageType.Lights, 0, 100);
            // Sets every type to 20, even Lights, whose own timer ran to 100, so the lock replaces
            // timers rather than extending them.
            c.LockAllUntil(20);
            Assert.False(c.IsReady(SabotageType.Blackout, 19.9));
            Assert.True(c.IsReady(SabotageType.Lights, 20));
            Assert.Equal(20.0, c.ReadyAt(SabotageType.Lights));
        }

        [Fact]
        public void Reset_makes_everything_ready()
        {
            var c = new SabotageCooldowns();
            c.Use(SabotageType.Lights, 50, 100);
            // After Reset, every type reports ready at time 0.
            c.Reset();
            Assert.True(c.IsReady(SabotageType.Lights, 0));
            Assert.Equal(0.0, c.ReadyAt(SabotageType.DoorLock));
        }
    }

    public class HoldTrackerTests
    {
        [Theory]
        [InlineData(3f, 2.19, false)]   // needs 3 * 0.8 - 0.2 = 2.2 s
        [InlineData(3f, 2.21, true)]
        [InlineData(0.25f, 0.0, true)]  // short holds always pass
        public void Completion_needs_80_percent_less_200ms(float required, double elapsed, bool ok)
        {
            // For a 0.25 s hold the requirement is 0.25 * 0.8 - 0.2 = 0 s, so completing at the
            // begin time passes.
            var h = new HoldTracker();
            h.Begin(1, "st", 100);
            Assert.Equal(ok, h.Validate(1, "st", required, 100 + elapsed));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_begin_allows_one_completion_pass_or_fail(bool firstPasses)
        {
            var h = new HoldTracker();
            h.Begin(1, "st", 0);
            // For a 1 s hold, which needs 0.6 s, the first check passes at 5 s or fails at 0.1 s;
            // either way the begin is spent, so the later check fails.
            Assert.Equal(firstPasses, h.Validate(1, "st", 1f, firstPasses ? 5 : 0.1));
            Assert.False(h.Validate(1, "st", 1f, 10));
        }

        [Fact]
        public void Needs_matching_client_and_key_and_a_wrong_key_does_not_consume()
        {
            var h = new HoldTracker();
            // With no begin yet, the check fails even when no hold time is required.
            Assert.False(h.Validate(1, "st", 0f, 0));
            h.Begin(1, "st", 0);
            // A wrong client and a wrong key both fail without spending the begin, so the matching
            // check after them still passes.
            Assert.False(h.Validate(2, "st", 1f, 5));
            Assert.False(h.Validate(1, "other", 1f, 5));
            Assert.True(h.Validate(1, "st", 1f, 5));
        }

        [Fact]
        public void New_begin_replaces_the_earlier_one()
        {
            var h = new HoldTracker();
            h.Begin(1, "a", 0);
            h.Begin(1, "a", 10);
            // The hold needs 2.2 s, but only 1 s has passed since the second begin at 10.
            Assert.False(h.Validate(1, "a", 3f, 11));   // timed from the second Begin
            h.Begin(1, "a", 0);
            // A begin for another key replaces the one for "a", so only one begin is kept per
            // client.
            h.Begin(1, "b", 0);
            Assert.False(h.Validate(1, "a", 1f, 5));
        }

        [Fact]
        public void Clear_forgets_all_begins()
        {
            var h = new HoldTracker();
            h.Begin(1, "st", 0);
            // After Clear, even a zero-second hold fails.
            h.Clear();
            Assert.False(h.Validate(1, "st", 0f, 5));
        }
    }
}
