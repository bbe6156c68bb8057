namespace IxdaRex
{
    using System.Diagnostics;
    using System.IO;

    [DebuggerStepThrough()]
    internal sealed class ConfigConverter
    {
        public static global::System.IO.MemoryStream IncreaseConfig(object a)
        {
            return (a as global::System.IO.MemoryStream);
        }
    }
}
