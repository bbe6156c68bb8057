/*
 * Implements IDatabase without any storage. Queries return empty arrays, null or new blank
 * objects, RunUpdate reports false, and the storage properties throw. This class never raises its
 * events. Only CreateAdHocSession passes caller data onward, into a PingHostListSourcePlist.
 */
using System;
using Seldevel.Model;
using Seldevel.Persistence;

namespace IxdaRex
{
	public sealed class IxdaRexDatabase : IDatabase, IDisposable
	{
		public void Dispose ()
		{
		}
		public bool RunUpdate ()
		{
			return false;
		}
		public event Action<Exception> OnInitialized;
		/// <summary>
		/// Squad, alert and aggregate storage are not available here, so any read of these
		/// properties throws InvalidOperationException.
		/// </summary>
		public ISquadStorage SquadStorage {
			get {
				throw new InvalidOperationException ();
			}
		}
		/// <summary>
		/// The returned list keeps the session id and target; LoadSession, by contrast, ignores its
		/// id and returns a blank list.
		/// </summary>
		public IPersistableHostList CreateAdHocSession (Guid sessionId, string originalTarget)
		{
			return new PingHostListSourcePlist () {
				SessionID = sessionId,
				OriginalTarget = originalTarget
			};
		}
		/// <summary>
		/// Null means no target is ever resolved.
		/// </summary>
		public string ResolveTarget (string target)
		{
			return null;
		}
		public ISessionSnapshot[] LoadSessionSnapshots ()
		{
			return new ISessionSnapshot[0];
		}
		public IPersistableHostList LoadSession (Guid sessionId)
		{
			return new PingHostListSourcePlist ();
		}
		public SessionSnapshot LoadSessionSnapshot (Guid sessionId)
		{
			return new SessionSnapshot ();
		}
		public void DeleteSession (int sessionDbId)
		{
		}
		public ISessionSnapshot[] LoadRunningSessionSnapshots ()
		{
			return new ISessionSnapshot[0];
		}
		public IAlertConfigStorage AlertConfigStorage {
			get {
				throw new InvalidOperationException ();
			}
		}
		public ISampleRequestStorage AggregateSampleRequests {
			get {
				throw new InvalidOperationException ();
			}
		}
		public event PersistenceUpdateHandler OnSessionUpdated;
		public event PersistenceUpdateHandler OnSquadUpdated;
	}
}
