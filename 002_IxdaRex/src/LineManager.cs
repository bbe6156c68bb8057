/*
 * Casts or unboxes an object to TextFileType; a wrong type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class LineManager
    {
        internal static TextFileType IncreaseConfig(object value)
        {
            return (TextFileType)value;
        }
    }
}
