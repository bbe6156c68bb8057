namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderToken
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::AppKit.NSMenuItem).TypeHandle;
        }
    }
}
