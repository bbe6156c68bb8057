/*
 * Returns value as a BitmapScope, or null for any other type.
 */
using CoreAnimation;

namespace IxdaRex
{
	internal sealed class ToolbarTable
	{

		internal static BitmapScope UncheckView( object value )
		{
			return value as BitmapScope;
		}
	}
}
