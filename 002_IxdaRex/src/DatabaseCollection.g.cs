namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DatabaseCollection
    {
        public static global::IxdaRex.StoreTable IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.StoreTable);
        }
    }
}
