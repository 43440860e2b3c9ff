// Stand-in for Unity's UnityEngine.Diagnostics.Utils: ForceCrash ends the process at once, with no
// quit handling, as a crash would.
using System;

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory
    {
        AccessViolation = 0,
        FatalError = 1,
        Abort = 2,
        PureVirtualFunction = 3
    }

    public static class Utils
    {
        public static void ForceCrash(ForcedCrashCategory crashCategory)
        {
            Console.WriteLine("[Crash] " + crashCategory);
            Console.Out.Flush();
            Environment.Exit(134);
        }
    }
}
