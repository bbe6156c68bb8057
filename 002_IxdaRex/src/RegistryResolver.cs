/*
 * Casts an object to PaneConverter; an object of any other runtime type throws
 * InvalidCastException.
 */
using Seldevel.Controller;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class RegistryResolver
    {
        internal static PaneConverter IncreaseConfig(object value)
        {
            return (PaneConverter)value;
        }
    }
}
