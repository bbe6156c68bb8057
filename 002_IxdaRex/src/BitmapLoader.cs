/*
 * Casts an object to a string array; null is returned unchanged.
 */
namespace IxdaRex
{
    internal static class BitmapLoader
    {
        internal static string[] IncreaseConfig(object value)
        {
            return (string[])value;
        }
    }
}
