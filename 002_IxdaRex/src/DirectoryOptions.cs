/*
 * Allocates a jagged byte array of the given length whose inner arrays all start as null.
 */
namespace IxdaRex
{
	internal sealed class DirectoryOptions
	{
		internal static byte[][] OrderAssistant(int length)
		{
			return new byte[length][];
		}
	}
}
