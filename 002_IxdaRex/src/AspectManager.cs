/*
 * Clears the referenced nullable LicenseStatusMode so that HasValue becomes false.
 */
using global::Seldevel.Licensing;

namespace IxdaRex
{
    internal static class AspectManager
    {
        internal static void IncreaseConfig(ref LicenseStatusMode? value)
        {
            value = default(LicenseStatusMode?);
        }
    }
}
