/*
 * Soft-casts an object to NSNumber, returning null when the object is anything else.
 */
namespace IxdaRex
{
	internal sealed class DeviceManager
	{
		internal static Foundation.NSNumber OrderAssistant(object value)
		{
			return value as Foundation.NSNumber;
		}
	}
}
