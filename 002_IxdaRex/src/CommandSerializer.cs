/*
 * Concatenates all array elements in order, treating null elements as empty; a null array throws.
 */
namespace IxdaRex
{
	internal sealed class CommandSerializer
	{
		internal static string OrderAssistant(string[] parts)
		{
			return string.Concat(parts);
		}
	}
}
