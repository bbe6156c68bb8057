namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextProvider
    {
        public static global::System.Action<global::IxdaRex.ToolboxStream, global::IxdaRex.EditorScope> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.ToolboxStream, global::IxdaRex.EditorScope>)a);
        }
    }
}
