namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlToken
    {
        public static global::AppKit.NSView IncreaseConfig(object a)
        {
            return (a as global::AppKit.NSView);
        }
    }
}
