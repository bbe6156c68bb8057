namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileOptions
    {
        public static global::Seldevel.Share.ShareEntry IncreaseConfig(object a)
        {
            return (a as global::Seldevel.Share.ShareEntry);
        }
    }
}
