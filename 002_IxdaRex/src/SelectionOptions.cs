/*
 * Casts an object to ActionTree; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class SelectionOptions
    {
        internal static ActionTree IncreaseConfig(object value)
        {
            return (ActionTree)value;
        }
    }
}
