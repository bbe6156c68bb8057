/*
 * Static slot for one DeflateStream; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class XmlFileService
	{
		internal static System.IO.Compression.DeflateStream managerMap;
	}
}
