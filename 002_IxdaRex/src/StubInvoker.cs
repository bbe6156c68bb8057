/*
 * Caches data-point buckets in a list sorted by tick key and works out which tick range still
 * needs loading for a view window. get_IncreaseConfig and get_RebuildControl return the lowest and
 * highest cached keys, or long.MinValue when the cache is empty. The range method asks for a
 * padded window around the view when the cache is empty or the view settings differ from the
 * stored properties; otherwise it asks only for the missing side.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
	public sealed class StubInvoker
	{
		public static int categoryInstance = 0;

		public SortedList<long, Seldevel.Model.IDataPointBucket> managerMap = new SortedList<long, Seldevel.Model.IDataPointBucket>();

		public TimeSpan ViewPeriod { get; set; }

		public int PlotPointCount { get; set; }

		public bool JitterEnabled { get; set; }

		/// <summary>
		/// The long.MinValue sentinel is what the range method tests to detect an empty cache.
		/// </summary>
		public long get_IncreaseConfig()
		{
			return (managerMap.Count <= 0) ? long.MinValue : managerMap.Keys[0];
		}

		public long get_RebuildControl()
		{
			return (managerMap.Count <= 0) ? long.MinValue : managerMap.Keys[managerMap.Count - 1];
		}

		public void IncreaseConfig()
		{
			lock (managerMap)
			{
				managerMap.Clear();
			}
		}

		/// <summary>
		/// Padding is a third of the TimeSpan from RegistryService.IncreaseConfig(viewEnd,
		/// viewStart), rounded down to a multiple of interval. For example, 1000 ticks with an
		/// interval of 30 gives 333, then 330. An interval of zero throws DivideByZeroException at
		/// the modulo.
		/// </summary>
		public FunctionHelper IncreaseConfig(TimeSpan viewPeriod, int plotPointCount, bool jitterEnabled, DateTime viewStart, DateTime viewEnd, DateTime dataStart, DateTime dataEnd, long interval)
		{
			long alignedStart = ConnectionConverter.IncreaseConfig(viewStart, interval).Ticks;
			long alignedEnd = ConnectionConverter.IncreaseConfig(viewEnd, interval).Ticks;
			long padding = RegistryService.IncreaseConfig(viewEnd, viewStart).Ticks / 3L;
			padding -= padding % interval;
			FunctionHelper range = new FunctionHelper();
			if (get_IncreaseConfig() == long.MinValue)
			{
				range.Start = alignedStart - padding;
				range.End = alignedEnd + padding;
			}
			else if (FileLayout.IncreaseConfig(viewPeriod, ViewPeriod) || plotPointCount != PlotPointCount || jitterEnabled != JitterEnabled)
			{
				range.Start = alignedStart - padding;
				range.End = alignedEnd + padding;
			}
			else
			{
				// The view reaches past both cached ends and data exists beyond both, so the whole
				// padded window is reloaded.
				if (viewStart.Ticks < get_IncreaseConfig() && get_IncreaseConfig() > dataStart.Ticks && viewEnd.Ticks > get_RebuildControl() && get_RebuildControl() < dataEnd.Ticks)
				{
					range.Start = alignedStart - padding;
					range.End = alignedEnd + padding;
				}
				else if (viewStart.Ticks - interval < get_IncreaseConfig() && get_IncreaseConfig() > dataStart.Ticks)
				{
					range.Start = alignedStart - padding;
					range.End = get_IncreaseConfig();
				}
				else if (viewEnd.Ticks > get_RebuildControl() && get_RebuildControl() < dataEnd.Ticks)
				{
					range.Start = get_RebuildControl() + interval;
					range.End = alignedEnd + padding;
				}
				else
				{
					return FunctionHelper.get_IncreaseConfig();
				}
			}
			// A zero-length range is reported the same way as having nothing to load.
			if (range.End == range.Start)
			{
				return FunctionHelper.get_IncreaseConfig();
			}
			return range;
		}
	}
}
