/*
 * Casts value to Action<ProcessStream>; null passes through, and a mismatch throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
	internal sealed class MenuItemType
	{

		internal static Action<ProcessStream> UncheckView( object value )
		{
			return (Action<ProcessStream>)value;
		}
	}
}
