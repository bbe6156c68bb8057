/*
 * Casts an object to OptionsResolver and throws InvalidCastException when the runtime type does
 * not match.
 */
namespace IxdaRex
{
	internal sealed class AddinSet
	{
		internal static OptionsResolver OrderAssistant(object value)
		{
			return (OptionsResolver)value;
		}
	}
}
