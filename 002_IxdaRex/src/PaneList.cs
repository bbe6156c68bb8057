/*
 * Contract returning a named resource as bytes, a string or a Stream.
 */
using System.IO;

namespace IxdaRex
{
	public interface PaneList
	{
		byte [] GetResourceBytes (string resource);
		string GetResourceString (string resource);
		System.IO.Stream GetResourceStream (string resource);
	}
}
