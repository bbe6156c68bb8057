/*
 * Describes one stored session for display as a settable bag of values. It is filled either
 * property by property after the parameterless constructor, or all at once by the full
 * constructor. Alias and DisplayName are worked out on each read by passing TargetDescription to
 * ControlService.IncreaseConfig. DisplayDate formats the start and end times in the current
 * thread's culture.
 */
using System;
using System.Threading;
using System.Net;
using Remoting;

namespace IxdaRex
{
	[ConstructClass(ConstructType.All)]
	public sealed class SessionSnapshot : Seldevel.Persistence.ISessionSnapshot
	{
		public SessionSnapshot ()
		{

		}

		/// <summary>
		/// origHost goes to OriginalTarget and targetDescription to TargetDescription; both are
		/// strings, so swapped arguments still compile. HasSamples is not set here and stays false,
		/// and State defaults to Unknown.
		/// </summary>
		public SessionSnapshot (string sessionId,
			DateTime startTime, DateTime endTime,
			string origHost, string targetDescription,
			IPAddress targetIP,
			Seldevel.Persistence.SessionPersistenceMode persistenceModeCode,
			int adHocParseCount,
			int sampleCount,
			Seldevel.Persistence.SessionState state = Seldevel.Persistence.SessionState.Unknown)
		{
			this.SessionID = sessionId;
			this.StartTime = startTime;
			this.EndTime = endTime;
			this.TargetDescription = targetDescription;
			this.OriginalTarget = origHost;
			this.TargetIP = targetIP;
			this.PersistenceMode = persistenceModeCode;
			this.AdHocLoadCycles = adHocParseCount;
			this.SampleCount = sampleCount;
			this.State = state;
		}

		public string SessionID { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		public IPAddress TargetIP { get; set; }

		public Seldevel.Persistence.SessionPersistenceMode PersistenceMode { get; set; }

		public int AdHocLoadCycles { get; set; }

		public int SampleCount { get; set; }

		public bool HasSamples { get; set; }

		public string TargetDescription { get; set; }

		public string OriginalTarget { get; set; }

		/// <summary>
		/// Each read calls ControlService.IncreaseConfig again, because no result is kept here.
		/// </summary>
		public string Alias { get { return ControlService.IncreaseConfig(TargetDescription).Alias; } }

		public string DisplayName { get { return ControlService.IncreaseConfig(TargetDescription).RebuildControl; } }

		public Seldevel.Persistence.SessionState State { get; set; }

		public string DisplayDate
		{
			get
			{
				var culture = Thread.CurrentThread.CurrentCulture;
				// Only the printed values are converted to local time; the branch tests below use
				// the unconverted StartTime and EndTime, so the same-day check compares their own
				// dates.
				DateTime start = StartTime.ToLocalTime();
				DateTime end = EndTime.ToLocalTime();

				// Identical instants print a single date and time, as short date then short time.
				if (StartTime == EndTime)
				{
					return string.Format("{0} {1}", start.ToString(culture.DateTimeFormat.ShortDatePattern),
						start.ToString(culture.DateTimeFormat.ShortTimePattern));
				}
				else if (StartTime.Date == EndTime.Date)
				{
					// Same date: the date once, then start and end times joined by a hyphen with
					// no spaces.
					return string.Format("{0} {1}-{2}", start.ToString(culture.DateTimeFormat.ShortDatePattern),
						start.ToString(culture.DateTimeFormat.ShortTimePattern), end.ToString(culture.DateTimeFormat.ShortTimePattern));
				}
				else
				{
					// Different dates: a full short date and time on each side, joined by " - ".
					return string.Format("{0} {1} - {2} {3}", start.ToString(culture.DateTimeFormat.ShortDatePattern),
						start.ToString(culture.DateTimeFormat.ShortTimePattern),
						end.ToString(culture.DateTimeFormat.ShortDatePattern), end.ToString(culture.DateTimeFormat.ShortTimePattern));
				}
			}
		}
	}
}
