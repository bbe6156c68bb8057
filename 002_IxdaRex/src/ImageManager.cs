/*
 * Casts an object to DatabaseSerializer<ConfigAttribute>; another generic argument throws
 * InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class ImageManager
    {
        internal static DatabaseSerializer<ConfigAttribute> IncreaseConfig(object value)
        {
            return (DatabaseSerializer<ConfigAttribute>)value;
        }
    }
}
