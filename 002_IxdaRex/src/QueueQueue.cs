/*
 * Casts value to NSMenuItem; null passes through, and a mismatch throws InvalidCastException.
 */
using AppKit;

namespace IxdaRex
{
	internal sealed class QueueQueue
	{

		internal static NSMenuItem UncheckView( object value )
		{
			return (NSMenuItem)value;
		}
	}
}
