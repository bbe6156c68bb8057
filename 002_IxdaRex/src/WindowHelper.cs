/*
 * Casts value to LiteHtmlNSButton; null passes through, and a mismatch throws
 * InvalidCastException.
 */
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
	internal sealed class WindowHelper
	{

		internal static LiteHtmlNSButton UncheckView( object value )
		{
			return (LiteHtmlNSButton)value;
		}
	}
}
