namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeploymentEditor
    {
        public static global::System.nuint IncreaseConfig(global::IxdaRex.SymbolContext[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
