namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileList
    {
        public static global::LiteHtmlSharp.Mac.LiteHtmlNSButton IncreaseConfig(object a)
        {
            return (a as global::LiteHtmlSharp.Mac.LiteHtmlNSButton);
        }
    }
}
