/*
 * Returns value as an NSTextView, or null for any other type.
 */
using AppKit;

namespace IxdaRex
{
	internal sealed class SelectionSettings
	{

		internal static NSTextView UncheckView( object value )
		{
			return value as NSTextView;
		}
	}
}
