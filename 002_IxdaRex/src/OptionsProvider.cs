/*
 * Casts an object to ConditionInvoker; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class OptionsProvider
    {
        internal static ConditionInvoker IncreaseConfig(object value)
        {
            return (ConditionInvoker)value;
        }
    }
}
