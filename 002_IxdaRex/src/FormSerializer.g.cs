namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FormSerializer
    {
        public static global::System.Action<global::Seldevel.ScriptedDOMPage.ControlHtmlElement, global::Seldevel.ScriptedDOMPage.ControlElementPosition> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::Seldevel.ScriptedDOMPage.ControlHtmlElement, global::Seldevel.ScriptedDOMPage.ControlElementPosition>)a);
        }
    }
}
