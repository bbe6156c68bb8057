namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionCollection
    {
        public static bool IncreaseConfig(global::Seldevel.ScriptedDOMPage.ControlElementPosition a, global::Seldevel.ScriptedDOMPage.ControlElementPosition b)
        {
            return (a != b);
        }
    }
}
