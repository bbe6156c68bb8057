namespace IxdaRex
{
    using System;
    using System.Diagnostics;
    using System.Net.Sockets;
    using System.Reflection;

    [DebuggerStepThrough()]
    internal sealed class FormInfo
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::System.Reflection.TargetInvocationException).TypeHandle;
        }
    }
}
