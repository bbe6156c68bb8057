/*
 * Casts an object to ProcessDesigner; an object of any other runtime type throws
 * InvalidCastException.
 */
using MimeKit;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace IxdaRex
{
    internal sealed class NodeResolver
    {
        internal static ProcessDesigner IncreaseConfig(object value)
        {
            return (ProcessDesigner)value;
        }
    }
}
