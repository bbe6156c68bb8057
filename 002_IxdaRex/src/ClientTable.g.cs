namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ClientTable
    {
        public static global::AngleSharp.Dom.Html.IHtmlSelectElement IncreaseConfig(object a)
        {
            return (a as global::AngleSharp.Dom.Html.IHtmlSelectElement);
        }
    }
}
