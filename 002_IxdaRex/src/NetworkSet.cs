/*
 * Casts an object to BouncyCastle RsaKeyParameters; other types throw InvalidCastException.
 */
using Org.BouncyCastle.Crypto.Parameters;

namespace IxdaRex
{
    internal sealed class NetworkSet
    {
        internal static RsaKeyParameters IncreaseConfig(object value)
        {
            return (RsaKeyParameters)value;
        }
    }
}
