/*
 * Implements IPersistableHostList as an ad hoc session that stores nothing. Callers can set the
 * session id, original target, times and target host, while the interface's load, save and delete
 * calls do nothing. Queries return fixed or empty results: zero cycles, no samples, the current
 * time, a null invoker and empty collections.
 */
using System;
using System.Collections.Generic;

using Seldevel.Model;
using Seldevel.Persistence;

namespace IxdaRex
{
	public sealed class PingHostListSourcePlist : IPersistableHostList
	{
		/// <summary>
		/// Stays -1, because nothing in this class assigns it.
		/// </summary>
		public int DbID { get; private set; } = -1;
		public Guid SessionID { get; set; }
		public string OriginalTarget { get; set; }
		public DateTime StartDateTime { get; set; }
		public DateTime EndTimeAtLoaded { get; set; }
		public TargetHost TargetHost { get; set; }

		/// <summary>
		/// Fixed at AdHoc; SetPersistenceMode does not change it.
		/// </summary>
		public SessionPersistenceMode PersistenceMode { get { return SessionPersistenceMode.AdHoc; } }
		/// <summary>
		/// Declared for the interface but never raised by this class.
		/// </summary>
		public event Action RequestRedisplay;

		/// <summary>
		/// Always 0, even after SetAdHocLoadCycles, which ignores its argument.
		/// </summary>
		public int AdHocLoadCycles { get { return 0; } }
		/// <summary>
		/// Always false, which matches LoadSamples loading nothing.
		/// </summary>
		public bool HasSamples { get { return false; } }

		#region IPersistableHostList implementation

		public void LoadSamples(PingHostList pingHostList, Seldevel.Model.Hosts hosts, ProgressInfo progress)
		{
		}

		//Ad hoc history loading.
		public void LoadAdHocHistory(PingSession session, PingHostList pingHostList, Seldevel.Model.Hosts hosts)
		{
			//Not in use yet.
		}

		/// <summary>
		/// Both values come from separate reads of DateTime.UtcNow, so the end can be a tick later
		/// than the start.
		/// </summary>
		public void GetSessionTimes(PingHostList pingHostList, Seldevel.Model.Hosts hosts, out DateTime sessionStartTime, out DateTime sessionEndTime)
		{
			sessionStartTime = DateTime.UtcNow;
			sessionEndTime = DateTime.UtcNow;
		}

		public void LoadPingHostData(PingHostList listSource, Seldevel.Model.Hosts hosts, DateTime start, DateTime end, int parseType)
		{
			//We don't load samples or hosts in Test-Net mode.
		}

		public void Save()
		{
			//Test-Net has no persistence, do nothing.
		}

		public void UpdateEndTime()
		{
		}

		public void SetGroupManager(PingGroupManager pingGroupMgr)
		{
		}

		public void SetAdHocLoadCycles(int adHocLoadCycles)
		{
		}

		public void UpdateTargetHost (TargetHost targetHost)
		{
		}

		public void SetPersistenceMode(SessionPersistenceMode mode)
		{
		}

		public void DeleteSamples(PingHostList listSource, DateTime start, DateTime finish)
		{
		}

		public void SaveAdHocSamples(PingHostList pingHostList, DateTime end, int adHocParseCycles)
		{ }

		public void Close()
		{
		}

		/// <summary>
		/// Returns null, so callers must check the result before using it.
		/// </summary>
		public Invoker CreateInvoker(PingHostList listSource, Seldevel.Model.Hosts hosts, DateTime startDate)
		{
			return null;
		}

		/// <summary>
		/// A default ArraySegment, whose Array is null and whose Count is 0.
		/// </summary>
		public System.ArraySegment<PingSession> LoadSessionSegment(PingHostList pingHostList, Seldevel.Model.Hosts hosts, DateTime selectedStartDate, DateTime selectedEndDate)
		{
			System.ArraySegment<PingSession> segment = new System.ArraySegment<PingSession>();
			return segment;
		}

		/// <summary>
		/// Returns a new empty list on each call, so callers can add to it without affecting later
		/// calls.
		/// </summary>
		public List<Invoker> LoadInvokers(PingHostList entry, Seldevel.Model.Hosts hosts, int parseType)
		{
			//No feature for this.
			return new List<Invoker>();
		}

		#endregion
	}
}
