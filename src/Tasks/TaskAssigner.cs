using System;
using System.Collections.Generic;

namespace LastLie.Tasks
{
    /// <summary>Deterministic per-player task assignment (used by the host when the match starts).</summary>
    public static class TaskAssigner
    {
        /// <summary>Picks up to <paramref name="perPlayer"/> distinct tasks out of <paramref name="taskCount"/>.</summary>
        public static int[] Assign(int taskCount, int perPlayer, System.Random rng)
        {
            // No tasks gives an empty array and never touches rng.
            if (taskCount <= 0) return Array.Empty<int>();
            // The count is capped at the pool size. With perPlayer 5 and taskCount 3, all 3 tasks
            // are given.
            int n = Math.Min(perPlayer, taskCount);

            var pool = new List<int>(taskCount);
            for (int i = 0; i < taskCount; i++) pool.Add(i);

            // Fisher-Yates shuffle of the whole pool
            for (int i = pool.Count - 1; i > 0; i--)
            {
                // j ranges over 0..i inclusive, which keeps each permutation equally likely.
                int j = rng.Next(i + 1);
                (pool[i], pool[j]) = (pool[j], pool[i]);
            }

            var result = pool.GetRange(0, n);
            // Sorted, so the draw order is not exposed. The same rng seed gives the same set.
            result.Sort();
            return result.ToArray();
        }
    }
}
