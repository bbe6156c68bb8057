/*
 * Casts an object to MenuHelper; incompatible values throw InvalidCastException.
 */
namespace IxdaRex
{
    internal static class BookmarkDesigner
    {
        internal static MenuHelper IncreaseConfig(object value)
        {
            return (MenuHelper)value;
        }
    }
}
