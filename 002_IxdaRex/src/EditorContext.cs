/*
 * Returns an int array's length as nuint, throwing NullReferenceException on null.
 */
using System;

namespace IxdaRex
{
	internal sealed class EditorContext
	{

		internal static nuint UncheckView( int[] values )
		{
			return (nuint)values.Length;
		}
	}
}
