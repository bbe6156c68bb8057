/*
 * Casts an object to ImageCollection and throws when the runtime type does not match.
 */
namespace IxdaRex
{
	internal sealed class DiskLoader
	{
		internal static ImageCollection OrderAssistant(object value)
		{
			return (ImageCollection)value;
		}
	}
}
