namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileStream
    {
        public static global::AngleSharp.Dom.Html.IHtmlInputElement IncreaseConfig(object a)
        {
            return ((global::AngleSharp.Dom.Html.IHtmlInputElement)a);
        }
    }
}
