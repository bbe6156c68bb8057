/*
 * Casts an object to ComponentSerializer; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class SolutionFactory
    {
        internal static ComponentSerializer IncreaseConfig(object value)
        {
            return (ComponentSerializer)value;
        }
    }
}
