/*
 * Picks one element from a sequence by key. IncreaseConfig sorts descending and returns the first
 * element, which has the largest key. RebuildControl sorts ascending and returns the element with
 * the smallest key. Both return default for an empty sequence and throw on a null source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex
{

	public static class ConditionSerializer
	{
		public static A IncreaseConfig<A, T1>(this IEnumerable<A> source, Func<A, T1> keySelector)
		{
			if (source == null)
			{
				throw new NullReferenceException ("source");
			}
			IOrderedEnumerable<A> orderedEnumerable = Enumerable.OrderByDescending<A, T1>(source, keySelector);
			return orderedEnumerable.FirstOrDefault<A>();
		}

		public static A RebuildControl<A, T1>(this IEnumerable<A> source, Func<A, T1> keySelector)
		{
			if (source == null)
			{
				throw new NullReferenceException ("source");
			}
			IOrderedEnumerable<A> orderedEnumerable = Enumerable.OrderBy<A, T1>(source, keySelector);
			return orderedEnumerable.FirstOrDefault<A>();
		}
	}
}
