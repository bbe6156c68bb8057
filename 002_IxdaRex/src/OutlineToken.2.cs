/*
 * Resets the referenced nullable float to null rather than zero.
 */
namespace IxdaRex
{
    internal sealed class OutlineToken
    {
        internal static void IncreaseConfig(ref float? value)
        {
            value = default(float?);
        }
    }
}
