/*
 * Casts an object to RemoteLicense, throwing InvalidCastException for incompatible values.
 */
namespace IxdaRex
{
    internal static class Aspect
    {
        internal static global::Seldevel.Licensing.RemoteLicense IncreaseConfig(object value)
        {
            return (global::Seldevel.Licensing.RemoteLicense)value;
        }
    }
}
