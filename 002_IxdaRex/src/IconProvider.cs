/*
 * Casts an object to ViewContext; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class IconProvider
    {
        internal static ViewContext IncreaseConfig(object value)
        {
            return (ViewContext)value;
        }
    }
}
