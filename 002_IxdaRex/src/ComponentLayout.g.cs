namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentLayout
    {
        public static global::Seldevel.ScriptedDOMPage.CheckableControlHtmlElement IncreaseConfig(object a)
        {
            return (a as global::Seldevel.ScriptedDOMPage.CheckableControlHtmlElement);
        }
    }
}
