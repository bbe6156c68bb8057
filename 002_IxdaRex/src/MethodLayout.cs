/*
 * Casts an object to MenuItemTree; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class MethodLayout
    {
        internal static MenuItemTree IncreaseConfig(object value)
        {
            return (MenuItemTree)value;
        }
    }
}
