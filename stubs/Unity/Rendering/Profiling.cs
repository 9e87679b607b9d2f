// Stand-in for Unity.Profiling's ProfilerRecorder: render counters read 0 (nothing is drawn); memory
// counters read the .NET process's own figures.
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        public ProfilerCategory(string categoryName) { Name = categoryName; }

        public string Name { get; }

        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
    }

    [Flags]
    public enum ProfilerRecorderOptions
    {
        None = 0,
        WrapAroundWhenCapacityReached = 8,
        SumAllSamplesInFrame = 16,
        Default = WrapAroundWhenCapacityReached | SumAllSamplesInFrame
    }

    public struct ProfilerRecorder : IDisposable
    {
        string _statName;

        /// <summary>
        /// capacity and options are ignored here, while Unity uses them to size the recorder's
        /// sample buffer and to choose how samples are gathered.
        /// </summary>
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1,
            ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) => new ProfilerRecorder { _statName = statName };

        public long LastValue => _statName switch
        {
            "GC Used Memory" => GC.GetTotalMemory(false),
            "System Used Memory" => Environment.WorkingSet,
            _ => 0L,
        };

        public void Dispose() => _statName = null;
    }
}
