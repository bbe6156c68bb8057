/*
 * Stores a route's hosts in an array where index i holds hop i + 1 and null marks a hop with no
 * host. Set grows the array to fit a new hop, while Remove and RemoveHostsNotAtHop clear slots and
 * then drop trailing empty slots. The hash code and the assigned-hop count are cached, and those
 * mutators reset both caches so the next read recomputes them. Most members take a lock, and the
 * enumerator walks a snapshot copy so the route can change while it is being iterated.
 */
namespace Seldevel.Model
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Net;
	using IxdaRex;

	/// <summary>
	/// Holds the hosts of a route, ordered by hop number (hop 1 is the first entry).
	/// </summary>
	public class RouteHosts : IEnumerable<KeyValuePair<ushort, EditorScope>>
	{
		#region Private Fields

		/// <summary>
		/// Written into the hash key in place of a HostID for an empty hop, so a gap hashes
		/// differently from a host.
		/// </summary>
		private const string NullHostKey = "-";

		/// <summary>
		/// Ends each hop's part of the hash key, so IDs 1 and 23 give "1|23|" rather than running
		/// together as "123".
		/// </summary>
		private const string HostKeySeparator = "|";

		private EditorScope[] _orderedHosts;

		/// <summary>
		/// Cached hash where 0 means not computed yet, so a key that hashes to 0 is rebuilt on
		/// every call.
		/// </summary>
		private int _hashCode;

		/// <summary>
		/// -1 tells AssignedHopsCount to recount.
		/// </summary>
		private int _assignedHopsCount = -1;

		#endregion

		#region Constructor

		public RouteHosts()
		{
			_orderedHosts = new EditorScope[0];
		}

		/// <summary>
		/// Starts with expectedLength empty hops, so LastHopNumber reports that length before any
		/// host is set.
		/// </summary>
		public RouteHosts(int expectedLength)
		{
			_orderedHosts = new EditorScope[expectedLength];
		}

		/// <summary>
		/// Uses the given array itself as storage, without copying it.
		/// </summary>
		public RouteHosts(EditorScope[] orderedHosts)
		{
			_orderedHosts = orderedHosts;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Counts non-null hops once and keeps the result until a mutator resets the cache.
		/// </summary>
		public int AssignedHopsCount
		{
			get
			{
				lock (this)
				{
					if (_assignedHopsCount == -1)
					{
						_assignedHopsCount = 0;
						foreach (EditorScope host in _orderedHosts)
						{
							if (host != null)
							{
								_assignedHopsCount++;
							}
						}
					}
					return _assignedHopsCount;
				}
			}
		}

		/// <summary>
		/// Counts hosts with a positive HostID and, unlike AssignedHopsCount, is not cached.
		/// </summary>
		public int ResponsiveHosts
		{
			get
			{
				lock (_orderedHosts)
				{
					int count = 0;
					for (int i = 0; i < _orderedHosts.Length; i++)
					{
						if (_orderedHosts[i] != null && _orderedHosts[i].HostID > 0)
						{
							count++;
						}
					}
					return count;
				}
			}
		}

		/// <summary>
		/// The array length, which includes empty hops: with only hops 1 and 3 set it is 3.
		/// </summary>
		public ushort LastHopNumber
		{
			get
			{
				lock (this)
				{
					return (ushort)_orderedHosts.Length;
				}
			}
		}

		public EditorScope LastHost
		{
			get
			{
				lock (this)
				{
					return _orderedHosts.Length > 0 ? _orderedHosts[_orderedHosts.Length - 1] : null;
				}
			}
		}

		public EditorScope this[ushort hop]
		{
			get { return GetHost(hop); }
			set { Set(hop, value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds a key from each hop's HostID or the dash, each followed by the separator, and
		/// hashes that string; hosts 5, empty and 7 give "5|-|7|".
		/// </summary>
		public override int GetHashCode()
		{
			if (_hashCode != 0)
			{
				return _hashCode;
			}
			lock (this)
			{
				string key = string.Empty;
				foreach (EditorScope host in _orderedHosts)
				{
					key = string.Concat(key, host?.HostID.ToString() ?? NullHostKey, HostKeySeparator);
				}
				_hashCode = key.GetHashCode();
				return _hashCode;
			}
		}

		/// <summary>
		/// Copies only the array of references, so the new route's hops change independently while
		/// it shares the same EditorScope objects.
		/// </summary>
		public RouteHosts Copy()
		{
			lock (this)
			{
				EditorScope[] copy = new EditorScope[_orderedHosts.Length];
				Array.Copy(_orderedHosts, copy, _orderedHosts.Length);
				return new RouteHosts(copy);
			}
		}

		/// <summary>
		/// Hop must be at least 1 and host non-null; setting hop 5 on a 3-slot route grows the
		/// array to 5, leaving hop 4 empty.
		/// </summary>
		public void Set(ushort hop, EditorScope host)
		{
			if (host == null)
			{
				throw new Exception(string.Format("Cannot set an empty host at hop {0}.", hop));
			}
			if (hop < 1)
			{
				throw new Exception(string.Format("Invalid hop {0} for host {1} ({2}).", hop, host.HostName, host.IPAddress));
			}
			lock (this)
			{
				if (_orderedHosts.Length < hop)
				{
					Array.Resize(ref _orderedHosts, hop);
				}
				_orderedHosts[hop - 1] = host;
				_hashCode = 0;
				_assignedHopsCount = -1;
			}
		}

		/// <summary>
		/// Removing the last hop also drops the empty hops before it: for a host, an empty hop and
		/// a host, Remove(3) leaves length 1.
		/// </summary>
		public void Remove(ushort hop)
		{
			lock (this)
			{
				if (_orderedHosts.Length >= hop)
				{
					_orderedHosts[hop - 1] = null;
				}
				TrimTrailingEmptyHops();
				_hashCode = 0;
				_assignedHopsCount = -1;
			}
		}

		public bool HasHostAtHop(ushort hop)
		{
			lock (this)
			{
				if (hop > _orderedHosts.Length)
				{
					return false;
				}
				return _orderedHosts[hop - 1] != null;
			}
		}

		/// <summary>
		/// Returns whatever was at the hop, or null, after storing the new host; Set's checks still
		/// apply, so a null host throws.
		/// </summary>
		public EditorScope ReplaceHost(ushort hop, EditorScope host)
		{
			lock (_orderedHosts)
			{
				EditorScope previous = GetHost(hop);
				Set(hop, host);
				return previous;
			}
		}

		/// <summary>
		/// Checks lengths, then cached hashes as a quick rejection, then requires the very same
		/// object at each hop.
		/// </summary>
		public bool HasSameHosts(RouteHosts routeHosts)
		{
			lock (this)
			{
				lock (routeHosts)
				{
					if (_orderedHosts.Length != routeHosts._orderedHosts.Length)
					{
						return false;
					}
					if (GetHashCode() != routeHosts.GetHashCode())
					{
						return false;
					}
					for (int i = 0; i < _orderedHosts.Length; i++)
					{
						if (!ReferenceEquals(_orderedHosts[i], routeHosts._orderedHosts[i]))
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		public int[] GetHostIDs()
		{
			lock (this)
			{
				// Empty hops give 0 at their position, keeping index i aligned with hop i + 1.
				int[] hostIDs = new int[_orderedHosts.Length];
				int index = 0;
				foreach (EditorScope host in _orderedHosts)
				{
					if (host != null)
					{
						hostIDs[index] = host.HostID;
					}
					index++;
				}
				return hostIDs;
			}
		}

		/// <summary>
		/// Unlike GetHostIDs, packs only the non-null hosts together, so positions no longer match
		/// hop numbers.
		/// </summary>
		public EditorScope[] GetHosts()
		{
			lock (this)
			{
				EditorScope[] hosts = new EditorScope[_orderedHosts.Length];
				int count = 0;
				foreach (EditorScope host in _orderedHosts)
				{
					if (host != null)
					{
						hosts[count] = host;
						count++;
					}
				}
				if (hosts.Length > count)
				{
					Array.Resize(ref hosts, count);
				}
				return hosts;
			}
		}

		/// <summary>
		/// Compares only hops both routes have; a hop is skipped when either side is null, has
		/// IsSpecialEmptyHost set or passes the IncreaseConfig check on its address, and the routes
		/// fail only when two remaining hosts differ in IPAddress.
		/// </summary>
		public bool Matches(RouteHosts otherHosts)
		{
			lock (this)
			{
				lock (otherHosts)
				{
					int length = Math.Min(_orderedHosts.Length, otherHosts._orderedHosts.Length);
					for (int i = 0; i < length; i++)
					{
						EditorScope host = _orderedHosts[i];
						EditorScope otherHost = otherHosts._orderedHosts[i];
						if (ReferenceEquals(host, otherHost))
						{
							continue;
						}
						if (host == null || host.IsSpecialEmptyHost || IxdaRex.PackageResolver.IncreaseConfig(host.IPAddress))
						{
							continue;
						}
						if (otherHost == null || otherHost.IsSpecialEmptyHost || IxdaRex.PackageResolver.IncreaseConfig(otherHost.IPAddress))
						{
							continue;
						}
						if (!host.IPAddress.Equals(otherHost.IPAddress))
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		/// <summary>
		/// Hops beyond the end give null.
		/// </summary>
		public EditorScope GetHost(ushort hop)
		{
			lock (this)
			{
				if (_orderedHosts.Length >= hop)
				{
					return _orderedHosts[hop - 1];
				}
				return null;
			}
		}

		public bool TryGetHost(ushort hop, out EditorScope host)
		{
			host = GetHost(hop);
			return host != null;
		}

		public bool TryGetHopNumber(EditorScope host, out ushort hop)
		{
			return TryGetHopNumber(host.HostID, out hop);
		}

		/// <summary>
		/// Returns the first hop whose HostID equals hostID; hop is 0 when none does.
		/// </summary>
		public bool TryGetHopNumber(int hostID, out ushort hop)
		{
			lock (this)
			{
				for (int i = 0; i < _orderedHosts.Length; i++)
				{
					if (_orderedHosts[i]?.HostID == hostID)
					{
						hop = (ushort)(i + 1);
						return true;
					}
				}
				hop = 0;
				return false;
			}
		}

		public void ShortenToHop(ushort hop)
		{
			lock (this)
			{
				if (_orderedHosts.Length > hop)
				{
					Array.Resize(ref _orderedHosts, hop);
				}
			}
		}

		/// <summary>
		/// Clears every slot holding this exact object except the one at hop, then trims trailing
		/// empty hops.
		/// </summary>
		public void RemoveHostsNotAtHop(EditorScope host, ushort hop)
		{
			lock (this)
			{
				for (int i = 0; i < _orderedHosts.Length; i++)
				{
					if (i + 1 != hop && ReferenceEquals(_orderedHosts[i], host))
					{
						_orderedHosts[i] = null;
					}
				}
				TrimTrailingEmptyHops();
				_hashCode = 0;
				_assignedHopsCount = -1;
			}
		}

		/// <summary>
		/// For each pair of slots i before j whose hosts pass IncreaseConfig, swaps them when the
		/// earlier one has the larger HostID, moving the lower ID to the earlier hop.
		/// </summary>
		public void FixDuplicateOrdering()
		{
			lock (this)
			{
				for (int i = 0; i < _orderedHosts.Length; i++)
				{
					for (int j = i + 1; j < _orderedHosts.Length; j++)
					{
						if (_orderedHosts[i] != null && _orderedHosts[j] != null
							&& _orderedHosts[i].IncreaseConfig(_orderedHosts[j])
							&& _orderedHosts[i].HostID > _orderedHosts[j].HostID)
						{
							EditorScope swap = _orderedHosts[i];
							_orderedHosts[i] = _orderedHosts[j];
							_orderedHosts[j] = swap;
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the array under the lock and yields from the copy, so no lock is held while the
		/// caller's loop runs; empty hops are skipped.
		/// </summary>
		public IEnumerator<KeyValuePair<ushort, EditorScope>> GetEnumerator()
		{
			EditorScope[] hosts;
			lock (this)
			{
				hosts = new EditorScope[_orderedHosts.Length];
				Array.Copy(_orderedHosts, hosts, _orderedHosts.Length);
			}
			for (int i = 0; i < hosts.Length; i++)
			{
				if (hosts[i] != null)
				{
					yield return new KeyValuePair<ushort, EditorScope>((ushort)(i + 1), hosts[i]);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Drops empty hops from the end of the route.
		/// </summary>
		private void TrimTrailingEmptyHops()
		{
			// Scans back to the last non-null slot and cuts the array just after it.
			for (int i = _orderedHosts.Length - 1; i >= 0; i--)
			{
				if (_orderedHosts[i] != null)
				{
					if (i < _orderedHosts.Length - 1)
					{
						Array.Resize(ref _orderedHosts, i + 1);
					}
					break;
				}
			}
		}

		#endregion
	}
}
