/*
 * Static slot for one NGraphics Brush; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class TextFileLoader
	{
		internal static NGraphics.Brush managerMap;
	}
}
