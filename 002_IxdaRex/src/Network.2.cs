/*
 * Declares a CommandAttribute holder and a void callback that receives an Action.
 */
using System;
using System.Net.Http;
namespace IxdaRex
{
    internal sealed class NetworkManager
    {
        internal static CommandAttribute managerMap;
    }
    public delegate void NetworkResolver(Action action);
}
