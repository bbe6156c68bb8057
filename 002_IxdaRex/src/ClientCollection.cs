/*
 * Tests two NSUrl values with the == operator and returns that result.
 */
namespace IxdaRex
{
	internal sealed class ClientCollection
	{
		internal static bool OrderAssistant(Foundation.NSUrl left, Foundation.NSUrl right)
		{
			return left == right;
		}
	}
}
