namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainLayout
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.Persistence.ISquadSummary[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
