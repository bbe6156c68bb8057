namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderList
    {
        public static global::System.Action<global::IxdaRex.ServerDesigner> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.ServerDesigner>)a);
        }
    }
}
