namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Connection
    {
        public static global::LiteHtmlSharp.CoreGraphics.CGContainer IncreaseConfig(object a)
        {
            return ((global::LiteHtmlSharp.CoreGraphics.CGContainer)a);
        }
    }
}
