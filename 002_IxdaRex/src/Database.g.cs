namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Database
    {
        public static global::System.@nint IncreaseConfig(int a)
        {
            return ((global::System.@nint)a);
        }
    }
}
