namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileHelper
    {
        public static global::System.Action<global::IxdaRex.TreeNodeHelper> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.TreeNodeHelper>)a);
        }
    }
}
