namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorTable
    {
        public static global::System.String IncreaseConfig(string a, string b, string c, string d)
        {
            return (a + b + c + d);
        }
    }
}
