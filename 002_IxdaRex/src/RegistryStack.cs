/*
 * Resets the referenced nullable SessionPersistenceMode to null, distinct from any of the enum's
 * values.
 */
using Seldevel.Persistence;

namespace IxdaRex
{
    internal sealed class RegistryStack
    {
        internal static void IncreaseConfig(ref SessionPersistenceMode? value)
        {
            value = default(SessionPersistenceMode?);
        }
    }
}
