namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneLoader
    {
        public static global::LiteHtmlSharp.Mac.LiteHtmlNSButton IncreaseConfig(object a)
        {
            return ((global::LiteHtmlSharp.Mac.LiteHtmlNSButton)a);
        }
    }
}
