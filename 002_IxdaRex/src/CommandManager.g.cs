namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandManager
    {
        public static global::System.Action<global::Seldevel.Settings.ServerConfiguration> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::Seldevel.Settings.ServerConfiguration>)a);
        }
    }
}
