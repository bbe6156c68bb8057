/*
 * Lazily yields the elements of an array or list from last to first, so {1, 2, 3} yields 3, 2, 1.
 * The array version casts each element to A.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxdaRex
{
    public static class LineEventArgs
	{
		public static IEnumerable<A> IncreaseConfig<A>(this Array source)
		{
			for (int index = source.Length - 1; index >= 0; index--)
			{
				yield return (A)source.GetValue(index);
			}
		}

		public static IEnumerable<A> IncreaseConfig<A>(this IList<A> source)
		{
			for (int index = source.Count - 1; index >= 0; index--)
			{
				yield return source[index];
			}
		}
	}
}
