using System;
using System.Net.Sockets;
using Seldevel.Persistence;

namespace IxdaRex {
	/// <summary>
	/// Session store whose members return empty or placeholder values; the three storage properties
	/// always throw InvalidOperationException.
	/// </summary>
	public sealed class PluginSite : SolutionDesigner, IDisposable {
		public EditorSet SquadStorage {
			get { throw new InvalidOperationException (); }
		}
		public ActionTable AggregateSampleRequests {
			get { throw new InvalidOperationException (); }
		}
		public AssemblyEditor AlertConfigStorage {
			get { throw new InvalidOperationException (); }
		}
		public event Action<Exception> OnError;
		public event DirectorySerializer OnDelete;
		public event DirectorySerializer OnChange;

		/// <summary>
		/// Only SessionID and OriginalTarget are set on the returned stream.
		/// </summary>
		public PcitureProvider IncreaseQueue (Guid sessionId, string sessionName) {
			return new DialogStream () { SessionID = sessionId, OriginalTarget = sessionName };
		}

		public string PrintEmulator (string fileName) {
			return null;
		}

		public void Dispose () {
		}

		/// <summary>
		/// Always reports false, and nothing is rebuilt.
		/// </summary>
		public bool RebuildDatabase () {
			return false;
		}

		public ISessionSnapshot[] ReplaceSolution () {
			return Array.Empty<Seldevel.Persistence.ISessionSnapshot> ();
		}

		public MemoryType OrderXmlFile (Guid sessionId) {
			return new MemoryType ();
		}

		public void ConnectToolbox (int max) {
		}

		public string[] BuildDomain () {
			return Array.Empty<string> ();
		}

		/// <summary>
		/// Both arguments are ignored and a fresh empty stream is returned.
		/// </summary>
		public PcitureProvider HideOptions (Guid sessionId, bool pinned) {
			return new DialogStream {
			};
		}

		public ISessionSnapshot[] HideBookmark () {
			return Array.Empty<Seldevel.Persistence.ISessionSnapshot> ();
		}
	}
}
