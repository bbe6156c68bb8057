namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Form
    {
        public static global::IxdaRex.DirectoryTree IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DirectoryTree)a);
        }
    }
}
