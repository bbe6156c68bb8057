/*
 * Casts an object to LineCollection and throws when the runtime type differs.
 */
namespace IxdaRex
{
	internal sealed class DomainStack
	{
		internal static LineCollection OrderAssistant(object value)
		{
			return (LineCollection)value;
		}
	}
}
