/*
 * Casts value to EventHandler<WindowSet>; null passes through, and a mismatch throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
	internal sealed class Toolbox
	{

		internal static EventHandler<WindowSet> UncheckView( object value )
		{
			return (EventHandler<WindowSet>)value;
		}
	}
}
