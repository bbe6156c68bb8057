namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandResolver
    {
        public static global::System.Action<global::IxdaRex.AspectHelper> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.AspectHelper>)a);
        }
    }
}
