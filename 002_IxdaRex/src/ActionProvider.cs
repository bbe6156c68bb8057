/*
 * Builds time-axis labels for a chart. ActionProvider picks a tick spacing from the chart's time
 * span and pixel width, walks the tick times across that span, and returns only the labels that
 * fit without overlapping. Each label is a DeviceFactory taken from a shared ImageOptions cache
 * keyed by tick time. CreateLabel builds a label only when the cache has none for that time, or
 * when the cached one's date flag differs. Label text is split at a time separator into
 * StreamToken parts, so the tick mark can line up with the separator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace IxdaRex
{
	/// <summary>
	/// Caches labels by DateTime ticks, guarded by a lock on the dictionary itself. A cache hit
	/// returns the same instance, so a caller that changes X or IsShowing changes the cached
	/// object.
	/// </summary>
	public sealed class ImageOptions
	{
		private Dictionary<long, DeviceFactory> labels;

		private TimeSpan interval = TimeSpan.Zero;

		public ImageOptions()
		{
			labels = new Dictionary<long, DeviceFactory>(100);
		}

		/// <summary>
		/// Only when StreamTree accepts the old and new values are the interval stored and every
		/// cached label dropped, under the same lock that lookups take.
		/// </summary>
		public void set_ReplaceRegistry(TimeSpan value)
		{
			if (StreamTree.ReplaceRegistry(interval, value))
			{
				object lockObject = labels;
				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(lockObject, ref lockTaken);
					interval = value;
					labels.Clear();
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(lockObject);
					}
				}
			}
		}

		/// <summary>
		/// A cached label is reused only if its HasDate matches; otherwise a new one from the
		/// factory overwrites it. The factory runs while the lock is held.
		/// </summary>
		public DeviceFactory ReplaceRegistry(DateTime time, bool hasDate, Func<DeviceFactory> factory)
		{
			lock (labels)
			{
				if (labels.TryGetValue(time.Ticks, out DeviceFactory cached))
				{
					if (cached.HasDate == hasDate)
					{
						return cached;
					}
					DeviceFactory replacement = factory.Invoke();
					labels[time.Ticks] = replacement;
					return replacement;
				}
				DeviceFactory created = factory.Invoke();
				labels.Add(time.Ticks, created);
				return created;
			}
		}
	}
	/// <summary>
	/// Holds a label's text, its left X, the offset from X to the tick mark, its pixel width, and
	/// whether it is drawn.
	/// </summary>
	public sealed class DeviceFactory
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string label;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double x;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double markOffset;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double width;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool hasDate;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isShowing;

		public string Label
		{
			get
			{
				return label;
			}
			set
			{
				label = value;
			}
		}

		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		public double MarkOffset
		{
			get
			{
				return markOffset;
			}
			set
			{
				markOffset = value;
			}
		}

		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public bool HasDate
		{
			get
			{
				return hasDate;
			}
			set
			{
				hasDate = value;
			}
		}

		public bool IsShowing
		{
			get
			{
				return isShowing;
			}
			set
			{
				isShowing = value;
			}
		}
	}
	public sealed class ActionProvider
	{
		public sealed class StreamToken
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string first;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string last;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string separator;

			public string First
			{
				get
				{
					return first;
				}
				set
				{
					first = value;
				}
			}

			public string Last
			{
				get
				{
					return last;
				}
				set
				{
					last = value;
				}
			}

			public string Separator
			{
				get
				{
					return separator;
				}
				set
				{
					separator = value;
				}
			}

			/// <summary>
			/// The label text is produced by FunctionService from First, Separator and Last.
			/// </summary>
			public override string ToString()
			{
				return FunctionService.ReplaceRegistry(First, Separator, Last);
			}

			public static string ReplaceRegistry(ActionProvider.StreamToken token)
			{
				return token.ToString();
			}
		}

		private ImageOptions labelCache;

		private NodeDesigner chart;

		private static string timeSeparator;

		public ActionProvider(NodeDesigner chart, ImageOptions labelCache)
		{
			this.chart = chart;
			this.labelCache = labelCache;
		}

		/// <summary>
		/// Requires about 40 pixels between ticks, then rounds up to the next step on a fixed
		/// ladder. For example, 60,000,000 ticks per pixel gives 2.4e9 ticks (4 minutes), so it
		/// picks 5 minutes. Anything beyond 36 hours rounds up to whole hours.
		/// </summary>
		private TimeSpan ChooseTickInterval(double ticksPerPixel)
		{
			TimeSpan minimum = TimeSpan.FromTicks((long)(ticksPerPixel * 40.0));
			if (minimum.TotalSeconds <= 5.0)
			{
				return TimeSpan.FromSeconds(5.0);
			}
			if (minimum.TotalSeconds <= 10.0)
			{
				return TimeSpan.FromSeconds(10.0);
			}
			if (minimum.TotalSeconds <= 15.0)
			{
				return TimeSpan.FromSeconds(15.0);
			}
			if (minimum.TotalMinutes <= 1.0)
			{
				return TimeSpan.FromMinutes(1.0);
			}
			if (minimum.TotalMinutes <= 2.0)
			{
				return TimeSpan.FromMinutes(2.0);
			}
			if (minimum.TotalMinutes <= 5.0)
			{
				return TimeSpan.FromMinutes(5.0);
			}
			if (minimum.TotalMinutes <= 10.0)
			{
				return TimeSpan.FromMinutes(10.0);
			}
			if (minimum.TotalMinutes <= 15.0)
			{
				return TimeSpan.FromMinutes(15.0);
			}
			if (minimum.TotalMinutes <= 30.0)
			{
				return TimeSpan.FromMinutes(30.0);
			}
			if (minimum.TotalMinutes <= 60.0)
			{
				return TimeSpan.FromMinutes(60.0);
			}
			if (minimum.TotalHours <= 2.0)
			{
				return TimeSpan.FromHours(2.0);
			}
			if (minimum.TotalHours <= 3.0)
			{
				return TimeSpan.FromHours(3.0);
			}
			if (minimum.TotalHours <= 4.0)
			{
				return TimeSpan.FromHours(4.0);
			}
			if (minimum.TotalHours <= 6.0)
			{
				return TimeSpan.FromHours(6.0);
			}
			if (minimum.TotalHours <= 12.0)
			{
				return TimeSpan.FromHours(12.0);
			}
			if (minimum.TotalHours <= 24.0)
			{
				return TimeSpan.FromHours(24.0);
			}
			if (minimum.TotalHours <= 36.0)
			{
				return TimeSpan.FromHours(36.0);
			}
			return TimeSpan.FromHours(Math.Ceiling(minimum.TotalHours));
		}

		/// <summary>
		/// Worked out once from a sample of the current time formatted in CurrentUICulture, then
		/// kept for the life of the process. Later culture changes do not update it.
		/// </summary>
		private static string TimeSeparator
		{
			get
			{
				if (timeSeparator == null)
				{
					DateTime now = DateTime.Now;
					string sample = now.ToString(ContextTree.ReplaceRegistry(89015), CultureInfo.CurrentUICulture);
					timeSeparator = (sample.Contains(ContextTree.ReplaceRegistry(17713)) ? ContextTree.ReplaceRegistry(17713) : ContextTree.ReplaceRegistry(5420));
				}
				return timeSeparator;
			}
		}

		/// <summary>
		/// Takes the long or short culture time pattern, rewrites it with four replacements,
		/// formats the time, and lowercases it. It then splits at the first TimeSeparator only. If
		/// that separator is absent, Split yields one element and reading parts[1] throws.
		/// </summary>
		public static StreamToken ReplaceRegistry(DateTime time, bool longTime)
		{
			CultureInfo cultureInfo = CultureInfo.CurrentCulture;
			string pattern = (longTime ? cultureInfo.DateTimeFormat.LongTimePattern : cultureInfo.DateTimeFormat.ShortTimePattern).Replace(ContextTree.ReplaceRegistry(89018), ContextTree.ReplaceRegistry(89023)).Replace(ContextTree.ReplaceRegistry(89026), ContextTree.ReplaceRegistry(89031))
				.Replace(ContextTree.ReplaceRegistry(89034), ContextTree.ReplaceRegistry(89015))
				.Replace(ContextTree.ReplaceRegistry(1941), "");
			string timeText = time.ToString(pattern, cultureInfo).ToLowerInvariant();
			string[] parts = timeText.Split(new string[] { TimeSeparator }, 2, StringSplitOptions.None);
			return new StreamToken
			{
				First = parts[0],
				Last = parts[1],
				Separator = TimeSeparator
			};
		}

		public static string ReplaceRegistry(DateTime time)
		{
			CultureInfo currentCulture = CultureInfo.CurrentCulture;
			return time.ToString(currentCulture.DateTimeFormat.ShortDatePattern, currentCulture);
		}

		/// <summary>
		/// With includeDate, the short date becomes First and the rejoined time becomes Last.
		/// Without it, the time parts are kept and only the separator changes.
		/// </summary>
		public static StreamToken ReplaceRegistry(DateTime time, bool includeDate, bool longTime)
		{
			StreamToken streamToken = ReplaceRegistry(time, longTime);
			return includeDate ? new StreamToken
			{
				First = ReplaceRegistry(time),
				Separator = ContextTree.ReplaceRegistry(1941),
				Last = FunctionService.ReplaceRegistry(streamToken.First, ContextTree.ReplaceRegistry(17713), streamToken.Last)
			} : new StreamToken
			{
				First = streamToken.First,
				Separator = ContextTree.ReplaceRegistry(17713),
				Last = streamToken.Last
			};
		}

		/// <summary>
		/// MarkOffset places the tick at the middle of the separator, and 8 pixels of padding are
		/// added to the width. For example, widths 20, 4 and 18 give an offset of 22 and a width of
		/// 50.
		/// </summary>
		private DeviceFactory CreateLabel(DateTime time, bool longTime, bool hasDate, Func<string, double> measureText)
		{
			DeviceFactory deviceFactory = new DeviceFactory();
			deviceFactory.HasDate = hasDate;
			StreamToken streamToken = ReplaceRegistry(time, hasDate, longTime);
			double firstWidth = measureText(streamToken.First);
			double lastWidth = measureText(streamToken.Last);
			double separatorWidth = measureText(streamToken.Separator);
			deviceFactory.Label = StreamToken.ReplaceRegistry(streamToken);
			deviceFactory.MarkOffset = firstWidth + separatorWidth / 2.0;
			deviceFactory.Width = firstWidth + separatorWidth + lastWidth + 8.0;
			return deviceFactory;
		}

		public DeviceFactory[] ReplaceRegistry(Func<string, double> measureText, int width)
		{
			TimeSpan span = chart.get_ReplaceRegistry();
			// A zero span, an end time at either DateTime limit, or a zero width yields the empty
			// result.
			if (StreamContext.ReplaceRegistry(span, TimeSpan.Zero) || DiskList.ReplaceRegistry(chart.get_ReplaceRegistry(), DateTime.MaxValue) || DiskList.ReplaceRegistry(chart.get_ReplaceRegistry(), DateTime.MinValue) || width == 0)
			{
				return StreamAttribute.ReplaceRegistry(0);
			}
			// Ticks / width is long division, so the remainder is dropped before the conversion to
			// double.
			double ticksPerPixel = (double)(chart.get_ReplaceRegistry().Ticks / width);
			TimeSpan interval = ChooseTickInterval(ticksPerPixel);
			// For example, a one-hour span over 600 pixels with a 5-minute interval gives 50
			// pixels per tick.
			int pixelsPerTick = (int)((double)interval.Ticks / ticksPerPixel);
			// For that example this is 12 + 3 = 15, and the array holds 18. That matches the 18
			// passes of the loop from -2 through 15.
			long tickCount = chart.get_ReplaceRegistry().Ticks / interval.Ticks + 3;
			DeviceFactory[] array = StreamAttribute.ReplaceRegistry((int)(tickCount + 3));
			DateTime endTime = chart.get_ReplaceRegistry().ToLocalTime();
			// Rounds the span's start time down to a multiple of the interval, then adds one
			// interval. This gives the first whole tick after the start.
			DateTime firstTick = new DateTime((endTime.Ticks - chart.get_ReplaceRegistry().Ticks) / interval.Ticks * interval.Ticks + interval.Ticks);
			if (DiskList.ReplaceRegistry(firstTick, DateTime.MinValue) || DiskList.ReplaceRegistry(firstTick, DateTime.MaxValue))
			{
				return StreamAttribute.ReplaceRegistry(0);
			}
			bool longTime = (interval.TotalMinutes < 1.0);
			double lastRight = double.MinValue;
			int count = 0;
			// Starting at -2 includes two earlier ticks, whose labels may still reach into the
			// left edge.
			for (int i = -2; i < tickCount + 1; i++)
			{
				DateTime tickTime = firstTick.AddTicks(i * interval.Ticks);
				if (DiskList.ReplaceRegistry(tickTime, DateTime.MaxValue) || DiskList.ReplaceRegistry(tickTime, DateTime.MinValue))
				{
					return StreamAttribute.ReplaceRegistry(0);
				}
				// Position is measured back from the right edge, where endTime sits at x = width.
				float position = (float)((double)tickTime.Subtract(endTime).Ticks / ticksPerPixel) + width;
				// The date flag comes from ActionInvoker comparing this tick time plus one day
				// with DateTime.Now. A change in that flag forces the label to be rebuilt.
				bool hasDate = ActionInvoker.ReplaceRegistry(tickTime.AddDays(1.0), DateTime.Now);
				DeviceFactory label = labelCache.ReplaceRegistry(tickTime, hasDate, () => CreateLabel(tickTime, longTime, hasDate, measureText));
				label.IsShowing = true;
				label.X = (double)position - label.MarkOffset;
				// When a label is wider than the tick spacing, only every Nth tick keeps its
				// label. N is the truncated value of width / spacing + 1; for example, 120 / 50 +
				// 1 = 3.4 gives every third tick. Zero spacing hides the label instead of dividing
				// by it.
				if (label.Width > (double)pixelsPerTick)
				{
					if (pixelsPerTick == 0)
					{
						label.IsShowing = false;
					}
					else if (tickTime.Ticks / interval.Ticks % (int)(label.Width / (double)pixelsPerTick + 1.0) != 0)
					{
						label.IsShowing = false;
					}
				}
				// Drops any label that would start at or before the right edge of the last label
				// shown.
				if (label.X <= lastRight)
				{
					label.IsShowing = false;
				}
				if (label.IsShowing)
				{
					lastRight = label.X + label.Width;
					array[count++] = label;
				}
			}
			// Trims the unused slots, leaving only the shown labels, in left-to-right order.
			Array.Resize(ref array, count);
			return array;
		}
	}
}
