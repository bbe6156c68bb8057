namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentList
    {
        public static object[] IncreaseConfig(int a)
        {
            return new object[a];
        }
    }
}
