/*
 * Casts an object to SolutionScope; incompatible values throw InvalidCastException.
 */
namespace IxdaRex
{
	internal static class ActivatorCollection
	{
		internal static SolutionScope IncreaseConfig(object value)
		{
			return (SolutionScope)value;
		}
	}
}
