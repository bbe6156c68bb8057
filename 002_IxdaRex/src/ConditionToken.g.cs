namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionToken
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::AppKit.NSMenu).TypeHandle;
        }
    }
}
