namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FunctionDictionary
    {
        public static global::System.Action<global::Seldevel.ScriptedDOMPage.ControlHtmlElement> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::Seldevel.ScriptedDOMPage.ControlHtmlElement>)a);
        }
    }
}
