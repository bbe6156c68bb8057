/*
 * Joins two strings with +, where a null operand counts as an empty string.
 */
namespace IxdaRex
{
	internal sealed class AspectSet
	{
		internal static string OrderAssistant(string first, string second)
		{
			return first + second;
		}
	}
}
