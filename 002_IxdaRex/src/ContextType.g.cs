namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextType
    {
        public static global::IxdaRex.DockingPane IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.DockingPane);
        }
    }
}
