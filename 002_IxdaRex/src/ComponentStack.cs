/*
 * Casts an object to DialogToken<QueueSite> and throws when the runtime type does not match.
 */
namespace IxdaRex
{
	internal sealed class ComponentStack
	{
		internal static DialogToken<QueueSite> OrderAssistant(object value)
		{
			return (DialogToken<QueueSite>)value;
		}
	}
}
