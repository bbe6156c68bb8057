/*
 * Holds one static Newtonsoft JObject shared by all code in the process.
 */
using Seldevel.Alerts;
using AlertLogEntry = Seldevel.Alerts.AlertLogEntry;
namespace IxdaRex
{
    internal sealed class ConnectionTree
    {
        internal static Newtonsoft.Json.Linq.JObject managerMap;
    }
}
