/*
 * Overwrites the referenced CommandScope with its type's default value.
 */
namespace IxdaRex
{
    internal static class AddinType
    {
        internal static void IncreaseConfig(ref CommandScope value)
        {
            value = default(CommandScope);
        }
    }
}
