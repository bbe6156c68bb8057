/*
 * Casts an object to SharedConfiguration; an incompatible instance throws InvalidCastException.
 */
namespace IxdaRex
{
	internal static class ActionStack
	{
		internal static global::Seldevel.Settings.SharedConfiguration IncreaseConfig(object value)
		{
			return (global::Seldevel.Settings.SharedConfiguration)value;
		}
	}
}
