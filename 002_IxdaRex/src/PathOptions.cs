/*
 * Casts an object to ToolbarContext; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class PathOptions
    {
        internal static ToolbarContext IncreaseConfig(object value)
        {
            return (ToolbarContext)value;
        }
    }
}
