/*
 * Casts an object to DisplaySettingsChangedHandler from Seldevel.Settings; mismatches throw
 * InvalidCastException.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    sealed class NetworkStream
    {
        static internal DisplaySettingsChangedHandler ReplaceRegistry (object o)
        {
            return (DisplaySettingsChangedHandler)o;
        }
        
    }
}
