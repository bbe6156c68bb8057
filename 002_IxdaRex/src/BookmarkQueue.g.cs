namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BookmarkQueue
    {
        public static bool IncreaseConfig(global::System.@nint a, global::System.@nint b)
        {
            return (a <= b);
        }
    }
}
