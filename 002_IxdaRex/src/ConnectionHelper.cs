/*
 * Hard-casts an object to UserAlertsView, throwing InvalidCastException on a mismatch rather than
 * returning null.
 */
namespace IxdaRex
{
	internal sealed class ConnectionHelper
	{
		internal static IxdaRex.Mac.UserAlertsView OrderAssistant(object value)
		{
			return (IxdaRex.Mac.UserAlertsView)value;
		}
	}
}
