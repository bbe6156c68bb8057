/*
 * Keeps a JSON-serializable list of DomainTable entries with an attached StatDefs value, builds
 * such a list from a fixed candidate set filtered by a MemoryCollection flag, and holds host
 * records in a registry shared across threads. TextFileType finds entries by type or by
 * case-insensitive name, removes them by name, and copies itself by rebuilding StatDefs and
 * passing each cloned entry through PluginInfo. Hosts keys EditorScope instances by HostID,
 * guarding every dictionary access with a lock on the dictionary itself. It seeds itself with an
 * EmptyHost at ID 0, keeps _nextHostID above every key added, and re-subscribes its name-change
 * handler whenever a host is added or made the target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace IxdaRex
{
	/// <summary>
	/// With MemberSerialization.OptIn, only members marked [JsonProperty] (here StatDefs) are
	/// serialized.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class TextFileType : List<DomainTable>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ActionLoader _statDefs;

		public TextFileType()
		{
		}

		[JsonProperty]
		public ActionLoader StatDefs
		{
			get
			{
				return _statDefs;
			}
			set
			{
				_statDefs = value;
			}
		}

		public A IncreaseConfig<A>() where A : DomainTable
		{
			// Returns the first entry whose runtime type is A or derives from it, or null when
			// none does; the static overload below serves as the predicate.
			return this.FirstOrDefault(TextFileType.IncreaseConfig<A>) as A;
		}

		public object IncreaseConfig()
		{
			TextFileType settings = new TextFileType();
			// StatDefs must be set before this call, because it is dereferenced here without a
			// null check.
			settings.StatDefs = StatDefs.IncreaseConfig(OutlineTable.managerMap);
			foreach (var configurable in this)
			{
				// Each entry is cloned and then passed through PluginInfo before being added, so
				// the copy is built from clones rather than from this list's own instances.
				settings.Add(PluginInfo.IncreaseConfig(configurable.Clone()));
			}
			return settings;
		}

		public TextFileType dyl()
		{
			return LineManager.IncreaseConfig(this.IncreaseConfig());
		}

		public DomainTable IncreaseConfig(string name)
		{
			DomainTable c;
			using (IEnumerator<DomainTable> enumerator = GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					c = enumerator.Current;
					// Matching is ordinal and ignores case, so "Abc" finds "ABC"; when several
					// names match, the earliest in list order is returned.
					if (c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						return c;
					}
				}
			}
			return null;
		}

		public void dym(string name)
		{
			// Removes only the first entry matching the name, and does nothing when no entry
			// matches.
			DomainTable configurableItem = this.IncreaseConfig(name);
			if (configurableItem != null)
			{
				Remove(configurableItem);
			}
		}

		private static bool IncreaseConfig<A>(DomainTable item) where A : DomainTable
		{
			return item is A;
		}
	}

	public static class SolutionCollection
	{
		public static TextFileType IncreaseConfig(MemoryCollection gridType, ActionLoader statDefs = null)
		{
			var items = new List<DomainTable>();
			items.Add(new WindowSite(gridType));
			items.Add(new SymbolOptions());
			items.Add(new MethodToken());
			items.Add(new EditorSite());
			items.Add(new StreamLayout());
			items.Add(new ControlInvoker());
			items.Add(new CommandDictionary());
			items.Add(new OutlineFactory());
			items.Add(new EmulatorHelper());
			items.Add(new BookmarkType());
			items.Add(new SolutionSettings());
			items.Add(new PartitionAttribute());
			items.Add(new ContextEventArgs());
			TextFileType dictOfOverrides = new TextFileType();
			// HasFlag keeps an item only if its GridType contains every bit of gridType; for bits
			// A|B, an item with only A is dropped, and a zero gridType keeps all thirteen
			// candidates.
			foreach (var item in items.Where(item => item.GridType.HasFlag(gridType)))
			{
				dictOfOverrides.Add(item);
			}
			// When no statDefs is given, StatDefs stays null, and calling the copying
			// IncreaseConfig() on the result would then fail.
			if (statDefs != null)
			{
				dictOfOverrides.StatDefs = statDefs;
			}
			return dictOfOverrides;
		}
	}

	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public sealed class IconList : Seldevel.Model.IComment
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _id;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime _date;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _contents;

		public IconList()
		{
		}

		public IconList(DateTime date, string contents)
		{
			Date = date;
			Contents = contents;
		}

		/// <summary>
		/// Copies ID, Date and Contents from any IComment implementation.
		/// </summary>
		public IconList(Seldevel.Model.IComment comment)
		{
			ID = comment.ID;
			Date = comment.Date;
			Contents = comment.Contents;
		}

		public int ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public DateTime Date
		{
			get
			{
				return _date;
			}
			set
			{
				_date = value;
			}
		}

		public string Contents
		{
			get
			{
				return _contents;
			}
			set
			{
				_contents = value;
			}
		}
	}

	public sealed class ConnectionList
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TreeNodeType _routes = new TreeNodeType();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DirectoryStream _sampleSets = new DirectoryStream();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<IconList> _comments = new List<IconList>();

		public ConnectionList()
		{
		}

		/// <summary>
		/// Starts from the first key of SampleSets, or default(DateTime) if it is empty, and
		/// returns DateTime.MaxValue instead whenever DomainResolver reports a match against the
		/// value DialogTree wrote into empty.
		/// </summary>
		public DateTime get_IncreaseConfig()
		{
			DateTime empty = default(DateTime);
			DateTime oldest = SampleSets.Keys.FirstOrDefault();
			DialogTree.IncreaseConfig(ref empty);
			if (DomainResolver.IncreaseConfig(oldest, empty))
			{
				oldest = DateTime.MaxValue;
			}
			return oldest;
		}

		public DateTime NewestSampleLoadedTo
		{
			get
			{
				return SampleSets.Keys.LastOrDefault();
			}
		}

		public TreeNodeType Routes
		{
			get
			{
				return _routes;
			}
			private set
			{
				_routes = value;
			}
		}

		public DirectoryStream SampleSets
		{
			get
			{
				return _sampleSets;
			}
			private set
			{
				_sampleSets = value;
			}
		}

		public List<IconList> Comments
		{
			get
			{
				return _comments;
			}
			private set
			{
				_comments = value;
			}
		}

		/// <summary>
		/// Clears sample sets and routes but leaves Comments untouched.
		/// </summary>
		public void IncreaseConfig()
		{
			SampleSets.Clear();
			Routes.Clear();
		}
	}
}

namespace Seldevel.Model
{
	using IxdaRex;

	public class Hosts
	{
		/// <summary>
		/// The empty host takes ID 0, and AddHost will throw unless its get_IncreaseConfig reports
		/// it ready.
		/// </summary>
		public Hosts()
		{
			EmptyHost = new EditorScope(null, IPAddress.None, MethodEditor.managerMap);
			EmptyHost.HostID = 0;
			AddHost(EmptyHost);
		}

		public event ConditionInvoker HostNameChanged;

		public event Action<EditorScope> HostCreated;

		public int Count
		{
			get
			{
				lock (_hostDict)
				{
					return _hostDict.Count;
				}
			}
		}

		public EditorScope EmptyHost
		{
			get;
			private set;
		}

		public EditorScope TargetHost
		{
			get;
			private set;
		}

		public bool ContainsHostWithId(EditorScope host)
		{
			return ContainsHostWithId(host.HostID);
		}

		public bool ContainsHostWithId(int hostID)
		{
			lock (_hostDict)
			{
				return _hostDict.ContainsKey(hostID);
			}
		}

		public EditorScope FindHostByIP(IPAddress ip)
		{
			lock (_hostDict)
			{
				return _hostDict.Values.FirstOrDefault(h => h.IPAddress.Equals(ip));
			}
		}

		public EditorScope GetHost(IPAddress ipAddress, IEnumerable<EditorScope> excludedCandidates = null)
		{
			lock (_hostDict)
			{
				// Among hosts accepted by dyp and not listed in excludedCandidates, the lowest
				// HostID wins; if hosts 3 and 5 both match and 3 is excluded, 5 is returned.
				return _hostDict.Values.Where(h => h.dyp(ipAddress) && (excludedCandidates == null || excludedCandidates.All(candidate => h != candidate))).OrderBy((EditorScope h) =>
				{
					return h.HostID;
				}).FirstOrDefault();
			}
		}

		public EditorScope GetHostByHostID(int hostID)
		{
			lock (_hostDict)
			{
				EditorScope host;
				_hostDict.TryGetValue(hostID, out host);
				return host;
			}
		}

		public EditorScope GetOrAddHost(string hostName, IPAddress ipAddress, string alias = null, IEnumerable<EditorScope> excludedCandidates = null)
		{
			EditorScope hostByIP = GetHost(ipAddress, excludedCandidates);
			if (hostByIP == null)
			{
				hostByIP = new EditorScope(hostName, ipAddress, alias);
				AddHostWithNewHostId(hostByIP);
				// Removing before adding keeps the handler subscribed only once for this host.
				hostByIP.remove_IncreaseConfig(new IxdaRex.ConditionInvoker(HandleHostNameChanged));
				hostByIP.add_IncreaseConfig(new IxdaRex.ConditionInvoker(HandleHostNameChanged));
				// A host created without a name gets the extra IncreaseConfig call here.
				if (string.IsNullOrEmpty(hostName))
				{
					hostByIP.IncreaseConfig(IxdaRex.MemoryTree.managerMap);
				}
			}
			return hostByIP;
		}

		private void HandleHostNameChanged(IHostNameResolutionArgs args)
		{
			if (HostNameChanged == null)
			{
				return;
			}
			HostNameChanged(args);
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key; otherwise _nextHostID is raised above the key,
		/// so adding key 7 while it is 3 makes it 8.
		/// </summary>
		public void Add(int key, EditorScope value)
		{
			lock (_hostDict)
			{
				_hostDict.Add(key, value);
				if (_nextHostID <= key)
				{
					_nextHostID = key + 1;
				}
			}
			// HostCreated is raised only after the lock is released.
			if (HostCreated == null)
			{
				return;
			}
			HostCreated(value);
		}

		public EditorScope[] GetHostsCopy()
		{
			lock (_hostDict)
			{
				return _hostDict.Values.ToArray();
			}
		}

		public EditorScope GetByDbID(int dbID)
		{
			lock (_hostDict)
			{
				return _hostDict.Values.FirstOrDefault(h => h.DbId == dbID);
			}
		}

		public int[] GetHostDbIDs()
		{
			lock (_hostDict)
			{
				return _hostDict.Select(h => h.Value.DbId).ToArray<int>();
			}
		}

		public void AddHost(EditorScope host)
		{
			// Only hosts reporting ready through get_IncreaseConfig may be stored.
			if (!host.get_IncreaseConfig())
			{
				throw new Exception(string.Format("Cannot add host to Hosts collection because host is not ready: {0},", host.ToString()));
			}
			Add(host.HostID, host);
			host.remove_IncreaseConfig(new IxdaRex.ConditionInvoker(HandleHostNameChanged));
			host.add_IncreaseConfig(new IxdaRex.ConditionInvoker(HandleHostNameChanged));
		}

		public void AddHostWithNewHostId(EditorScope host)
		{
			lock (_hostDict)
			{
				// Skips IDs already taken: with _nextHostID at 4 and keys 4 and 5 present, the
				// host gets 6 and the counter becomes 7.
				while (_hostDict.ContainsKey(_nextHostID))
				{
					_nextHostID++;
				}
				host.HostID = _nextHostID;
				_nextHostID++;
			}
			AddHost(host);
		}

		public string[] ToText()
		{
			List<string> text = new List<string>();
			lock (_hostDict)
			{
				EditorScope host;
				foreach (EditorScope value in _hostDict.Values)
				{
					host = value;
					text.Add(string.Format("--------------- {0} ---------------", host.ToText()));
				}
			}
			return text.ToArray();
		}

		/// <summary>
		/// The target can be set only once; an unready host is given a fresh ID, and a ready host
		/// must be either absent or the same instance already stored under its ID.
		/// </summary>
		public void SetTargetHost(EditorScope targetHost)
		{
			if (TargetHost != null)
			{
				throw new Exception("Cannot change the target host once a route is loaded.");
			}
			if (!targetHost.get_IncreaseConfig())
			{
				AddHostWithNewHostId(targetHost);
			}
			else
			{
				lock (_hostDict)
				{
					EditorScope host;
					if (_hostDict.TryGetValue(targetHost.HostID, out host))
					{
						if (host != targetHost)
						{
							throw new Exception("There is already a different host with same hostID.");
						}
					}
					else
					{
						AddHost(targetHost);
					}
				}
			}
			TargetHost = targetHost;
			TargetHost.remove_IncreaseConfig(new IxdaRex.ConditionInvoker(HandleHostNameChanged));
			TargetHost.add_IncreaseConfig(new IxdaRex.ConditionInvoker(HandleHostNameChanged));
		}

		public void ReplaceEmptyHost(EditorScope emptyHost)
		{
			lock (_hostDict)
			{
				// First throws InvalidOperationException if the current EmptyHost is not in the
				// dictionary; the nested lock taken by Add succeeds because Monitor locks are
				// reentrant for the same thread.
				int key = _hostDict.First((KeyValuePair<int, EditorScope> h) =>
				{
					return h.Value == EmptyHost;
				}).Key;
				_hostDict.Remove(key);
				EmptyHost = emptyHost;
				AddHost(EmptyHost);
			}
		}

		/// <summary>
		/// Starts at 1 because the constructor reserves ID 0 for the empty host.
		/// </summary>
		private int _nextHostID = 1;

		private Dictionary<int, EditorScope> _hostDict = new Dictionary<int, EditorScope>();
	}
}
