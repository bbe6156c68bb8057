/*
 * Caches query results per host for a single session and queries again through the GroupSite only
 * when the requested time window changes. WindowStream.CheckPlugin creates it and calls
 * IncreaseConfig to empty the cache whenever that session's data is cleared or rewritten.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex
{		
	public sealed class ProjectTree : DomainScope
	{
		readonly int							sessionDbId;		
		readonly Toolbox<int, PaneOptions>	cache;		
		readonly GroupSite 					connectionProvider;
		
		public ProjectTree (int sessionDbId, GroupSite connProvider)
		{
			this.sessionDbId = sessionDbId;
			// The cache is a PackageQueue built with a six-minute span.
			cache = new PackageQueue<int, PaneOptions> (TimeSpan.FromMinutes(6));
			connectionProvider = connProvider;
		}
		
		public int SessionDbId { 
			get { return sessionDbId; } 
		}
		
		public void IncreaseConfig () {	cache.Clear (); }		
		
		/// <summary>
		/// The cache gets two delegates: one builds an entry from a fresh query, the other keeps an
		/// existing entry only when its window equals start and end exactly and otherwise replaces
		/// it with a fresh query. The returned points are then filtered to the window, both ends
		/// inclusive.
		/// </summary>
		public List<MenuEditor> RebuildControl (int hostDbId, DateTime start, DateTime end)
		{
			var r =  cache.IncreaseConfig (hostDbId, 
				__ => new PaneOptions { 
					DataPoints = connectionProvider.RebuildControl (sessionDbId, hostDbId, start, end), 
					Start = start, 
					End = end 
				}, 
				(i, p) => {
					var dps = p;
					if(p.Start != start || p.End != end) {
						dps = new PaneOptions { 
							DataPoints = connectionProvider.RebuildControl (sessionDbId, hostDbId, start, end), 
							Start = start, 
							End = end 
						};
					}
				
					return dps;
				});
			
			return r.DataPoints.Where (x => x.Timestamp >= start && x.Timestamp <= end).ToList ();
		}		
		
		public sealed class PaneOptions
		{
			/// <summary>
			/// DebuggerBrowsable Never hides the backing fields, so the debugger shows only the
			/// properties.
			/// </summary>
			[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
			System.Collections.Generic.List<MenuEditor> dataPoints;
			[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
			System.DateTime start;
			[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
			System.DateTime end;
			
			public PaneOptions()
			{
			}
			
			public System.Collections.Generic.List<MenuEditor> DataPoints
			{
				get
				{
					return dataPoints;
				}
				set
				{
					dataPoints = value;
				}
			}
			
			public System.DateTime Start
			{
				get
				{
					return start;
				}
				set
				{
					start = value;
				}
			}
			
			public System.DateTime End
			{
				get
				{
					return end;
				}
				set
				{
					end = value;
				}
			}
		}
	}
}
