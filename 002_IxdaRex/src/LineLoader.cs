/*
 * Widens an array's length through uint to nuint; three items give 3.
 */
using System;

namespace IxdaRex
{
	internal sealed class LineLoader
	{
		internal static nuint UncheckView( EditorAttribute[] items )
		{
			return (uint)items.Length;
		}
	}
}
