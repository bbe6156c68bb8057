namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionStream
    {
        public static global::LiteHtmlSharp.Mac.LiteHtmlNSInput IncreaseConfig(object a)
        {
            return (a as global::LiteHtmlSharp.Mac.LiteHtmlNSInput);
        }
    }
}
