namespace IxdaRex
{
    using System.Diagnostics;
    using System.IO;

    [DebuggerStepThrough()]
    internal sealed class Directory
    {
        public static string IncreaseConfig(object a, object b, object c)
        {
            return string.Concat(a, b, c);
        }
    }
}
