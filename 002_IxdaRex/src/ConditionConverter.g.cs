namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionConverter
    {
        public static global::System.nuint IncreaseConfig(global::AngleSharp.Dom.IElement[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
