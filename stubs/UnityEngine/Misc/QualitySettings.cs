// Stand-in for Unity's QualitySettings and UnityEngine.Profiling.Profiler: the quality level is only
// recorded (nothing is rendered); memory figures come from the .NET garbage collector.
using System;

namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>
        /// A fixed list, while Unity takes the levels from the project's quality settings.
        /// </summary>
        private static readonly string[] levels =
        {
            "Menu", "VR1", "VR2", "VR3", "VR4", "VR5", "VR6", "LowCapturePanorama", "HighCapturePanorama", "DisplayPanorama",
        };
        private static int level;

        public static string[] names { get { return (string[])levels.Clone(); } }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, levels.Length - 1);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long usedHeapSizeLong { get { return GC.GetTotalMemory(false); } }

        public static long GetTotalReservedMemoryLong()
        {
            // The process working set, not Unity's allocator figures.
            return Environment.WorkingSet;
        }

        public static long GetMonoUsedSizeLong()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetMonoHeapSizeLong()
        {
            return Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GetMonoUsedSizeLong());
        }
    }
}
