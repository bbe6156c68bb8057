namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConfigSet
    {
        public static string IncreaseConfig(string a, string b)
        {
            return (a + b);
        }
    }
}
