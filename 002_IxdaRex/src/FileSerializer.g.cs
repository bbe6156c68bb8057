namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileSerializer
    {
        public static global::Seldevel.ViewModel.TraceWindowDetails IncreaseConfig(object a)
        {
            return ((global::Seldevel.ViewModel.TraceWindowDetails)a);
        }
    }
}
