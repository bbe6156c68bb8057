namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorContext
    {
        public static global::System.Action<global::IxdaRex.TextFileList> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.TextFileList>)a);
        }
    }
}
