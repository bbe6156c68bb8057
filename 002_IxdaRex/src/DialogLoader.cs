/*
 * Adds two TimeSpans; a sum beyond TimeSpan's range throws OverflowException.
 */
using System;

namespace IxdaRex
{
	internal sealed class DialogLoader
	{

		internal static TimeSpan UncheckView( TimeSpan left, TimeSpan right )
		{
			return left + right;
		}
	}
}
