namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderType
    {
        public static object[] IncreaseConfig(object a)
        {
            return (a as object[]);
        }
    }
}
