/*
 * Allocates a string array of the given length, with every slot starting as null.
 */
namespace IxdaRex
{
	internal sealed class ActivityToken
	{
		internal static string[] OrderAssistant(int length)
		{
			return new string[length];
		}
	}
}
