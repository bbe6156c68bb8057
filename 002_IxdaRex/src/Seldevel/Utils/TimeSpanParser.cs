/*
 * Turns a TimeSpan or a number of seconds into one rounded number with a unit, and parses
 * comma-separated number-and-unit text back into a TimeSpan. Every display overload ends in
 * TimeSpanToDisplay(ts, roundMinutes), and both directions use the same looked-up unit names.
 */
using System;
using IxdaRex;

namespace Seldevel.Utils
{
	/// <summary>TimeSpan 格式化显示（人性化格式）</summary>
	public static class TimeSpanParser
	{
	/// <summary>秒转时长</summary>
		public static string SecondsToDisplay(double seconds)
		{return TimeSpanToDisplay(TimeSpan.FromSeconds(seconds));}
		    /// <summary>自定义（时间间隔）对像的字符串表示形式</summary>
		public static string ToDisplayString(this TimeSpan ts)
		{  return TimeSpanToDisplay(ts); }
		/// <summary>Timespan 转化为人类能理解的语言表达</summary>
		public static string TimeSpanToDisplay(TimeSpan ts)
		{return TimeSpanToDisplay(ts, false);}
		public static string TimeSpanToDisplay(TimeSpan ts, bool roundMinutes)
		{	if(ControlTable.IncreaseConfig(ts, TimeSpan.Zero)) return string.Empty;
		    string name; double value;
		    // The thresholds run from largest to smallest. 3 days gives 3 with the day unit, while
		    // 90 minutes fails the day and hour checks and gives 90 with the minute unit.
		    if(ComponentConverter.IncreaseConfig(ts, TimeSpan.FromDays(2.0))){value = Math.Round(ts.TotalDays, 2); name = BuilderResolver.IncreaseConfig(115875);}
			else if(ControlDictionary.IncreaseConfig(ts, TimeSpan.FromHours(2.0))){value = Math.Round(ts.TotalHours, 2);
				name = BuilderResolver.IncreaseConfig(115882);}
			else if(ControlDictionary.IncreaseConfig(ts, TimeSpan.FromMinutes(2.0)))
			{value = Math.Round(ts.TotalMinutes, roundMinutes ? 0 : 2);
				name = BuilderResolver.IncreaseConfig(115891);}
			else
			{value = Math.Round(ts.TotalSeconds, roundMinutes ? 0 : 2);
		    name = BuilderResolver.IncreaseConfig(115904);}
		    // This is compared after rounding, so 1.4 seconds with roundMinutes gives 1 and takes
		    // this separate formatting call.
		    if (value == 1.0)
		        return Directory.IncreaseConfig(value, BuilderResolver.IncreaseConfig(3708), name);
		    return value + BuilderResolver.IncreaseConfig(3708) + name + BuilderResolver.IncreaseConfig(5957);
			}
		/// <summary>
		/// Reads back what TimeSpanToDisplay writes, one "number unit" part per comma, so two
		/// parts such as 5 hours and 23 minutes add up; the unit names are the formatter's own, in
		/// singular or plural form. An unknown unit throws FormatException.
		/// </summary>
		public static TimeSpan TimeSpanFromString(string text)
		{	TimeSpan total = TimeSpan.Zero;
			foreach (string part in text.Split(','))
			{	string[] words = part.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				double value = double.Parse(words[0], System.Globalization.CultureInfo.InvariantCulture);
				string unit = words.Length > 1 ? words[1].Trim() : string.Empty;
				// Units are matched by prefix, ignoring case, in the order day, hour, minute,
				// second. Each part adds to the total, and "2 x, 30 y" sums both spans.
				if (unit.StartsWith(BuilderResolver.IncreaseConfig(115875), StringComparison.OrdinalIgnoreCase)) total += TimeSpan.FromDays(value);
				else if (unit.StartsWith(BuilderResolver.IncreaseConfig(115882), StringComparison.OrdinalIgnoreCase)) total += TimeSpan.FromHours(value);
				else if (unit.StartsWith(BuilderResolver.IncreaseConfig(115891), StringComparison.OrdinalIgnoreCase)) total += TimeSpan.FromMinutes(value);
				else if (unit.StartsWith(BuilderResolver.IncreaseConfig(115904), StringComparison.OrdinalIgnoreCase)) total += TimeSpan.FromSeconds(value);
				else throw new FormatException(text);
			}
			return total;
		}
	}//
}//ns
