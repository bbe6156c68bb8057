/*
 * Clears the referenced nullable LicenseStatusMode so it holds no value.
 */
using Seldevel.Licensing;

namespace IxdaRex
{
    sealed class ImageStream
    {
        static internal void ReplaceRegistry (ref LicenseStatusMode? status)
        {
            status = null;
        }
    }
}
