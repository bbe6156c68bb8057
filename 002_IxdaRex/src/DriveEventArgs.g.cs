namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveEventArgs
    {
        public static global::System.Action<global::Seldevel.ScriptedDOMPage.ControlHtmlElement, global::AngleSharp.Dom.Html.IHtmlElement, string> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::Seldevel.ScriptedDOMPage.ControlHtmlElement, global::AngleSharp.Dom.Html.IHtmlElement, string>)a);
        }
    }
}
