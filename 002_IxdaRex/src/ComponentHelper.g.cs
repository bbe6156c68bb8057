namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentHelper
    {
        public static bool IncreaseConfig(global::Seldevel.ScriptedDOMPage.ControlElementSize a, global::Seldevel.ScriptedDOMPage.ControlElementSize b)
        {
            return (a == b);
        }
    }
}
