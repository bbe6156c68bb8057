namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogSet
    {
        public static global::AppKit.NSView IncreaseConfig(object a)
        {
            return ((global::AppKit.NSView)a);
        }
    }
}
