/*
 * Static slot for one Mustache FormatCompiler; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ReferenceLoader
	{
		internal static Mustache.FormatCompiler managerMap;
	}
}
