/*
 * Soft-casts an object to UserAlertsView with as, yielding null on a mismatch instead of throwing.
 */
namespace IxdaRex
{
	internal sealed class ActivityStream
	{
		internal static IxdaRex.Mac.UserAlertsView OrderAssistant(object value)
		{
			return value as IxdaRex.Mac.UserAlertsView;
		}
	}
}
