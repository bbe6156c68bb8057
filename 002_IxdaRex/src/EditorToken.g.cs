namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EditorToken
    {
        public static global::IxdaRex.StoreTree IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.StoreTree);
        }
    }
}
