/*
 * Declares a holder for one static ActivatorProvider and a void callback taking
 * IClientAlertActionEventArgs.
 */
using Seldevel.Utils;
using Seldevel.Alerts;
namespace IxdaRex
{
    internal sealed class ConnectionAttribute
    {
        internal static ActivatorProvider managerMap;
    }
    public delegate void ConnectionStream(IClientAlertActionEventArgs args);
}
