/*
 * Helpers for float timing values in which consecutive negative constants act as sentinels. The
 * predicates test for those sentinels, and IncreaseConfig(float, float, float) compares floats
 * within a tolerance. The string overloads turn a value into "--", "negative", an empty string or
 * a formatted number.
 */
using System;

namespace IxdaRex
{
	public static class GroupLoader
	{
		public static int managerMap;

		public static readonly float bxx = -4194304f;
		public static readonly float categoryInstance = -4194303f;
		public static readonly float timerPosition = -4194302f;
		public static readonly float captionHandle = -4194301f;
		public static readonly float childTimer = -4194300f;

		/// <summary>
		/// NaN counts as equal only to NaN. Other values match when identical or when their
		/// difference is below tolerance; for example, 1.0 and 1.05 match with tolerance 0.1.
		/// </summary>
		public static bool IncreaseConfig (float first, float second, float tolerance)
		{
			if (float.IsNaN (first) && float.IsNaN (second)) {
				return true;
			}
			if (float.IsNaN (first) || float.IsNaN (second)) {
				return false;
			}

			if (first == second) {
				return true;
			}

			return (System.Math.Abs (first - second) < tolerance);
		}

		public static bool RebuildControl(float instance)
		{
			return (instance == bxx);
		}

		public static bool CopyResource(float instance)
		{
			return RebuildControl(instance) || DeployCommand(instance);
		}

		public static bool EnableFunction (float instance)
		{
			return (instance == childTimer);
		}

		public static bool CheckPlugin (float instance)
		{
			return instance < 0;
		}

		public static bool PublishReference (float instance)
		{
			return (instance == timerPosition);
		}

		public static bool DeployCommand (float instance)
		{
			return (instance == categoryInstance);
		}


		public static string IncreaseConfig(float instance, int maxDigits = 2, string unit = " ms", IFormatProvider formatProvider = null)
		{
			if (formatProvider == null) {
				formatProvider = System.Globalization.CultureInfo.CurrentUICulture;
			}

			if (RebuildControl(instance) ) return "--";
			// Every sentinel except bxx is negative and returns "negative" here, so of the values
			// that reach the next line, only NaN gives "--".
			if (CheckPlugin(instance)) return "negative";
			if (DeployCommand(instance) || float.IsNaN(instance) || instance < 0) return "--";
			// maxDigits builds the format, e.g. 2 gives "{0:F2}", so 12.345 becomes "12.35 ms"
			// under a culture using '.' as decimal separator.
			return string.Format (formatProvider, "{0:F" + maxDigits + "}", instance) + unit;
		}

		public static string IncreaseConfig(float instance)
		{
			if (RebuildControl(instance) ) return string.Empty;
			if (CheckPlugin(instance)) return "negative";
			if (DeployCommand(instance) || float.IsNaN(instance) || instance < 0) return "--";
			// Math.Round rounds halves to even, and "#" prints nothing for zero: 2.5 gives "2",
			// and 0.4 gives an empty string.
			return string.Format("{0:#}", System.Math.Round(instance));
		}

		public static string IncreaseConfig(TimeSpan timeSpan) {
			// Long division truncates to whole milliseconds before the float conversion, so 1.9999
			// ms becomes 1.
			float timeMs = timeSpan.Ticks / System.TimeSpan.TicksPerMillisecond;
			return IncreaseConfig(timeMs, 2, " s", DirectoryResolver.managerMap);
		}
	}
}
