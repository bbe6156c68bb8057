namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorDictionary
    {
        public static global::Seldevel.ScriptedDOMPage.RadioControlHtmlElement IncreaseConfig(object a)
        {
            return (a as global::Seldevel.ScriptedDOMPage.RadioControlHtmlElement);
        }
    }
}
