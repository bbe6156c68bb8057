namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BookmarkInvoker
    {
        public static global::IxdaRex.DiskAttribute IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DiskAttribute)a);
        }
    }
}
