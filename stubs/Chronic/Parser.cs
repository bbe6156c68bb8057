// Stand-in for the Chronic library (not served here): reads a date phrase such as "now", "yesterday 14:30", "5 minutes ago", "in 2 hours" or a plain date.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Chronic {
	public class Span {
		internal Span(DateTime start) { Start = start; }

		public DateTime? Start { get; }
	}

	public class Parser {
		static readonly Regex Offset = new Regex(@"^(?:in\s+)?(\d+)\s+(second|minute|hour|day|week|month|year)s?(?:\s+(ago|from now))?$", RegexOptions.IgnoreCase);
		static readonly Regex DayWord = new Regex(@"^(now|today|yesterday|tomorrow)(?:\s+(?:at\s+)?(.+))?$", RegexOptions.IgnoreCase);

		/// <summary>Returns the span the phrase names, or null when the phrase is not understood.</summary>
		public Span Parse(string phrase) {
			string text = (phrase ?? string.Empty).Trim();
			DateTime now = DateTime.Now;

			Match match = Offset.Match(text);
			if (match.Success && (match.Groups[3].Success || text.StartsWith("in", StringComparison.OrdinalIgnoreCase))) {
				int count = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
				if (string.Equals(match.Groups[3].Value, "ago", StringComparison.OrdinalIgnoreCase))
					count = -count;
				return new Span(Shift(now, match.Groups[2].Value.ToLowerInvariant(), count));
			}

			match = DayWord.Match(text);
			if (match.Success) {
				string word = match.Groups[1].Value.ToLowerInvariant();
				if (word == "now")
					return match.Groups[2].Success ? null : new Span(now);
				DateTime day = now.Date.AddDays(word == "yesterday" ? -1 : word == "tomorrow" ? 1 : 0);
				if (!match.Groups[2].Success)
					return new Span(day);
				DateTime time;
				return TryParse(match.Groups[2].Value, out time) ? new Span(day + time.TimeOfDay) : null;
			}

			DateTime date;
			return TryParse(text, out date) ? new Span(date) : null;
		}

		static bool TryParse(string text, out DateTime date) {
			return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date)
				|| DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date);
		}

		static DateTime Shift(DateTime from, string unit, int count) {
			switch (unit) {
				case "second": return from.AddSeconds(count);
				case "minute": return from.AddMinutes(count);
				case "hour": return from.AddHours(count);
				case "day": return from.AddDays(count);
				case "week": return from.AddDays(7 * count);
				case "month": return from.AddMonths(count);
				default: return from.AddYears(count);
			}
		}
	}
}
