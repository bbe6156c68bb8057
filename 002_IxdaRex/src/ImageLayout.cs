/*
 * Casts an object to DialogSerializer; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class ImageLayout
    {
        internal static DialogSerializer IncreaseConfig(object value)
        {
            return (DialogSerializer)value;
        }
    }
}
