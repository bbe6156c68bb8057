using System;
using Remoting;
using Seldevel;
using Seldevel.Persistence;

namespace IxdaRex
{
	[ConstructClass(ConstructType.All)]
	public sealed class ActivityProvider : ISessionSnapshot
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityProvider"/> class.
		/// </summary>
		public ActivityProvider()
		{
		}

		/// <summary>
		/// targetName becomes OriginalTarget and displayName becomes TargetDescription; note the
		/// swapped order. HasSamples is not set here.
		/// </summary>
		public ActivityProvider(
			string sessionId, 
			DateTime startTime, DateTime endTime,
			string targetName, string displayName,
			System.Net.IPAddress targetIP,
			SessionPersistenceMode persistenceMode, int adhocLoadCycles, int sampleCount,
			SessionState state = SessionState.Unknown)
		{
			this.SessionID = sessionId;
			this.StartTime = startTime;
			this.EndTime = endTime;
			this.TargetDescription = displayName;
			this.OriginalTarget = targetName;
			this.TargetIP = targetIP;
			this.PersistenceMode = persistenceMode;
			this.AdHocLoadCycles = adhocLoadCycles;
			this.SampleCount = sampleCount;
			this.State = state;
		}

		public string SessionID
		{
			get; set;
		}

		public DateTime StartTime
		{
			get; set;
		}

		public DateTime EndTime
		{
			get; set;
		}

		public System.Net.IPAddress TargetIP
		{
			get; set;
		}

		public SessionPersistenceMode PersistenceMode
		{
			get; set;
		}

		public int AdHocLoadCycles
		{
			get; set;
		}

		public int SampleCount
		{
			get; set;
		}

		public bool HasSamples
		{
			get; set;
		}

		public string TargetDescription
		{
			get; set;
		}

		public string OriginalTarget
		{
			get; set;
		}

		/// <summary>
		/// Alias and DisplayName parse TargetDescription again on every read.
		/// </summary>
		public string Alias
		{
			get { return DialogCollection.FromString (this.TargetDescription).Alias; }
		}

		public string DisplayName
		{
			get { return DialogCollection.FromString (this.TargetDescription).Name; }
		}

		public SessionState State
		{
			get; set;
		}

		/// <summary>
		/// There are three layouts: start and end equal, start and end on the same day, and start
		/// and end on different days. Times are shown in local time using the UI culture's short
		/// patterns.
		/// </summary>
		public string DisplayDate
		{
			get
			{
				var culture = System.Globalization.CultureInfo.CurrentUICulture;
				var localStart = this.StartTime.ToLocalTime ();
				var localEnd = this.EndTime.ToLocalTime ();

				if (this.StartTime.IsSameDateTime (this.EndTime))
				{
					return String.Format ("480E1EACC4C1E1968E0C7800BDF93B89", localStart.ToString (culture.DateTimeFormat.ShortDatePattern), localStart.ToString (culture.DateTimeFormat.ShortTimePattern));
				}

				if (this.StartTime.Date.IsSameDateTime (this.EndTime.Date))
				{
					return String.Format ("29CD24DC4C535B08602C908E2DB3DE38", localStart.ToString (culture.DateTimeFormat.ShortDatePattern), localStart.ToString (culture.DateTimeFormat.ShortTimePattern), localEnd.ToString (culture.DateTimeFormat.ShortTimePattern));
				}

				return String.Format ("C311608C993500F6BEBA40B36BEC2001", localStart.ToString (culture.DateTimeFormat.ShortDatePattern), localStart.ToString (culture.DateTimeFormat.ShortTimePattern), localEnd.ToString (culture.DateTimeFormat.ShortDatePattern), localEnd.ToString (culture.DateTimeFormat.ShortTimePattern));
			}
		}
	}
}
