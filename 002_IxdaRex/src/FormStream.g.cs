namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FormStream
    {
        public static global::System.Action<global::Seldevel.Persistence.SessionPersistenceMode> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::Seldevel.Persistence.SessionPersistenceMode>)a);
        }
    }
}
