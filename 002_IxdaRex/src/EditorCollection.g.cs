namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorCollection
    {
        public static bool IncreaseConfig(global::System.Guid a, global::System.Guid b)
        {
            return (a == b);
        }
    }
}
