namespace IxdaRex
{
    using System.Diagnostics;
    using System.Net.Sockets;

    [DebuggerStepThrough()]
    internal sealed class ClientContext
    {
        public static global::System.Net.Sockets.SocketException IncreaseConfig(object a)
        {
            return (a as global::System.Net.Sockets.SocketException);
        }
    }
}
