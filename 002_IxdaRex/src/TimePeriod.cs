/*
 * Holds a length plus start and end bounds fixed by one anchor datetime; the constructor and every
 * Update overload funnel into the three-argument Update, which derives the other bound through
 * helper calls.
 */
using System;
using Remoting;
using Seldevel.Common;

namespace IxdaRex {
	/// <summary>
	/// Represents a time period between a start and an end datetime.
	/// </summary>
	[ConstructClass (ConstructType.All)]
	public sealed class TimePeriod : ITemporalRange, IEquatable<TimePeriod> {
		private TimeSpan period = TimeSpan.Zero;
		private DateTime start = DateTime.MinValue;
		private DateTime end = DateTime.MinValue;

		public TimePeriod () {}

		public TimePeriod (DateTime dateTime, TimeSpan length, bool anchorAtEnd = true) {
			this.Update (dateTime, length, anchorAtEnd);
		}

		public TimeSpan Period {
			get { return period; }
		}

		public DateTime StartDatime {
			get { return start; }
		}

		public DateTime EndDatime {
			get { return end; }
		}

		public void Update (DateTime dateTime, TimeSpan length, bool  anchorAtEnd = true) {
			period = length;
			if (anchorAtEnd) {
				end = dateTime;
				start = DomainQueue.IncreaseConfig (end, length);
			} else {
				start = dateTime;
				end = SolutionConverter.IncreaseConfig (start, length);
			}
		}

		/// <summary>
		/// Keeps the stored length and anchors the given datetime as the new end.
		/// </summary>
		public void Update (DateTime dateTime) {
			Update (dateTime, period);
		}

		public void Update (TimeSpan length) {
			// Keeps the current end and recomputes start from the new length.
			Update (end, length);
		}

		public static TimePeriod Next (TimePeriod previous) {
			// The result shares previous's end and length, since the constructor anchors at the
			// end by default.
			return new TimePeriod (previous.EndDatime, previous.Period);
		}

		public override string ToString () {
			return string.Format (BuilderResolver.IncreaseConfig (89644),
				StartDatime.ToString (BuilderResolver.IncreaseConfig (89711)),
				Period.ToString (),
				EndDatime.ToString (BuilderResolver.IncreaseConfig (89711)));
		}

		public bool Equals (TimePeriod other) {
			// Compares only end and length through helper calls, so start is not checked directly.
			return DomainResolver.IncreaseConfig (EndDatime, other.EndDatime) && ControlTable.IncreaseConfig (Period, other.Period);
		}
	}
}
