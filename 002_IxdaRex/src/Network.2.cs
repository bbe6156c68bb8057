using System;
using System.Net.Http;
namespace IxdaRex
{
    internal sealed class NetworkManager
    {
        internal static DialogStream managerMap;
    }
    public delegate void NetworkResolver(Action action);
}
