/*
 * Holds one shared DeviceToken in a static field, at its default until assigned.
 */
namespace IxdaRex
{
	internal sealed class StubLoader
	{

		internal static DeviceToken urlHeader;
	}
}
