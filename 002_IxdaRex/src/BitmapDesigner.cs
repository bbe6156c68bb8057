/*
 * Casts an object to string; null passes through, other types throw.
 */
namespace IxdaRex
{
    internal static class BitmapDesigner
    {
        internal static string IncreaseConfig(object value)
        {
            return (string)value;
        }
    }
}
