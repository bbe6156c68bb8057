namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorSerializer
    {
        public static global::System.Action<global::AppKit.NSMenuItem> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::AppKit.NSMenuItem>)a);
        }
    }
}
