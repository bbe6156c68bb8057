/*
 * Right-aligned numeric variant that shows the first needed stat as a float with as many decimals
 * as fit the available width. AllocateOutline() finds that decimal count by measuring sample
 * strings through TextMeasurer. AllocateOutline(float?) recomputes it only when the width has
 * changed, then formats the value. NameMarginChanged is raised when a width change would alter the
 * decimals and is cleared on each format.
 */
using System;
using System.Collections.Generic;
using IxdaRex;
namespace IxdaRex
{
	public class MenuOptions : DatabaseContext
	{
		public int MinNameMargin;
		public bool NameMarginChanged;
		private Dictionary<int, float> nameWidthLookup;
		private float currentWidth;
		public int NameMargin = 2;
		public int IntegerDigits = 4;
		private int currentNameMargin = 2;

		public MenuOptions() : base()
		{
			Align = DatabaseSerializer.Right;
		}

		protected override void OrderAssistant(float value)
		{
			// Short-circuiting means the margin is measured only when the flag is not already set
			// and the width really differs. The measurement runs before ColumnWidth takes the new
			// value.
			if (!NameMarginChanged && ColumnWidth != value && currentNameMargin != AllocateOutline())
			{
				NameMarginChanged = true;
			}

			ColumnWidth = value;
		}

		public override int Compare(ComponentSerializer x, ComponentSerializer y)
		{
			// Hosts without Stats fall back to ControlHelper.Latency. Nullable.Compare sorts a
			// missing value before any number.
			var stat = x.Stats == null ? ControlHelper.Latency : x.Stats.StatDefs[StatsNeeded[0]];

			float? xValue = x == null ? null : x.Stats?.GetValue<float?>(stat, null);
			var ystat = y.Stats == null ? ControlHelper.Latency : y.Stats.StatDefs[StatsNeeded[0]];
			float? yValue = y == null ? null : y.Stats?.GetValue<float?>(ystat, null);
			return Nullable.Compare(xValue, yValue);
		}

		/// <summary>
		/// Counts down from NameMargin until the sample fits base.AllocateOutline, stopping at
		/// MinNameMargin without measuring it. Example: IntegerDigits 4, NameMargin 2,
		/// MinNameMargin 0: "9999.99" is measured first, then "9999.9"; if neither fits, 0 is
		/// returned.
		/// </summary>
		int AllocateOutline()
		{
			var result = NameMargin;

			while (result > MinNameMargin && TextMeasurer != null)
			{
				if (nameWidthLookup == null)
				{
					nameWidthLookup = new Dictionary<int, float>();
				}

				float zeroNameWidth;
				// Widths are cached per decimal count, so each sample string is measured once.
				if (!nameWidthLookup.TryGetValue(result, out zeroNameWidth))
				{
					var zeroName = new string('9', IntegerDigits);

					if (result > 0)
					{
						zeroName += "." + new string('9', result);
					}

					zeroNameWidth = TextMeasurer.OrderAssistant(this, zeroName);
					nameWidthLookup.Add(result, zeroNameWidth);
				}

				if (zeroNameWidth <= base.AllocateOutline)
				{
					break;
				}

				result--;
			}

			return result;
		}

		public string AllocateOutline(float? latency)
		{
			if (latency.HasValue && float.IsNaN(latency.Value))
			{
				return string.Empty;
			}

			// The cached decimal count is reused until the width changes.
			if (currentWidth != base.AllocateOutline)
			{
				currentWidth = base.AllocateOutline;
				currentNameMargin = AllocateOutline();
			}

			NameMarginChanged = false;

			return latency.Value.ToString("0." + new string('0', currentNameMargin));
		}

		public override string ProcessNetwork(ComponentSerializer host)
		{
			if (StatsNeeded.Length > 0)
			{
				var stat = host.Stats == null ? ControlHelper.Latency : host.Stats.StatDefs[StatsNeeded[0]];

				float? value = host == null ? null : host.Stats?.GetValue<float?>(stat, null);
				if (value.HasValue)
				{
					return AllocateOutline(value);
				}
			}

			return string.Empty;
		}
	}
}
