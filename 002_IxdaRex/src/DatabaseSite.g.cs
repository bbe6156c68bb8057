namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DatabaseSite
    {
        public static object IncreaseConfig(object a)
        {
            return (a as object);
        }
    }
}
