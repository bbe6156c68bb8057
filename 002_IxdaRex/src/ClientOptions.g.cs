namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ClientOptions
    {
        public static global::Foundation.NSMutableAttributedString IncreaseConfig(object a)
        {
            return ((global::Foundation.NSMutableAttributedString)a);
        }
    }
}
