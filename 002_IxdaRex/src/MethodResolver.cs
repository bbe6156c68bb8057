/*
 * Resets the referenced nullable long to null, so HasValue becomes false.
 */
namespace IxdaRex
{
    internal sealed class MethodResolver
    {
        internal static void IncreaseConfig(ref long? value)
        {
            value = default(long?);
        }
    }
}
