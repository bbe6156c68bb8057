/*
 * Returns a double array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
	sealed class ActivityList
	{
		static internal nuint ReplaceRegistry (double[] array)
		{
			return (nuint)array.Length;
		}
	}
}
