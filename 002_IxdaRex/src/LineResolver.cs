/*
 * Holds one static RouteHosts reference, shared process-wide and null until something assigns it.
 */
using System.Security.Cryptography;
using Newtonsoft.Json;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
namespace IxdaRex
{
    internal sealed class LineResolver
    {
        internal static Seldevel.Model.RouteHosts managerMap;
    }
}
