namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogInvoker
    {
        public static global::IxdaRex.EditorSite IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.EditorSite);
        }
    }
}
