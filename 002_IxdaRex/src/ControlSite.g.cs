namespace IxdaRex
{
    using System.Diagnostics;
    using System.Net;

    [DebuggerStepThrough()]
    internal sealed class ControlSite
    {
        public static global::System.Net.IPAddress[] IncreaseConfig(int a)
        {
            return new global::System.Net.IPAddress[a];
        }
    }
}
