/*
 * Casts an object to PackageHelper; an object of another type throws InvalidCastException.
 */
using System.Numerics;
using MimeKit;
using Org.BouncyCastle.Bcpg;

namespace IxdaRex
{
    internal sealed class ReferenceSerializer
    {
        internal static PackageHelper IncreaseConfig(object value)
        {
            return (PackageHelper)value;
        }
    }
}
