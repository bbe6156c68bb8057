namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainDesigner
    {
        public static global::IxdaRex.DockingPaneManager IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DockingPaneManager)a);
        }
    }
}
