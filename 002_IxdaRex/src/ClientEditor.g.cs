namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ClientEditor
    {
        public static global::IxdaRex.Drive IncreaseConfig(object a)
        {
            return ((global::IxdaRex.Drive)a);
        }
    }
}
