namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveService
    {
        public static global::IxdaRex.RegistryType IncreaseConfig(object a)
        {
            return ((global::IxdaRex.RegistryType)a);
        }
    }
}
