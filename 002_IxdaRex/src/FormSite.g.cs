namespace IxdaRex
{
    using System;
    using System.Diagnostics;
    using System.Text;

    [DebuggerStepThrough()]
    internal sealed class FormSite
    {
        public static global::System.nuint IncreaseConfig(global::System.Text.EncodingInfo[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
