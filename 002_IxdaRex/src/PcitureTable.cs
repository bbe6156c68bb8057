/*
 * Returns value as an NSScrollView, or null for any other type.
 */
using AppKit;

namespace IxdaRex
{
	internal sealed class PcitureTable
	{

		internal static NSScrollView UncheckView( object value )
		{
			return value as NSScrollView;
		}
	}
}
