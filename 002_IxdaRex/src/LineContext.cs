/*
 * Holds one static Seldevel.Licensing ILicense reference, shared by every caller and null until
 * assigned.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Chronic;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
namespace IxdaRex
{
    internal sealed class LineContext
    {
        internal static Seldevel.Licensing.ILicense managerMap;
    }
}
