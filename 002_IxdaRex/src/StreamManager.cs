using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// Tracks one time graph per host and keeps their visible window, follow state and sample-time
	/// scale in step; both maps must be added to and removed from together.
	/// </summary>
	public sealed class StreamManager
	{
		public event Method ViewRangeChanged;

		public event Action<LineHelper> TimegraphsChanged;

		public event DialogInvoker ViewFollowed;

		public event DialogSet ErrorOccurred;

		public FormConverter ccb;

		private readonly ConcurrentDictionary<string, IHost> hostsByKey;

		private readonly ConcurrentDictionary<IHost, NodeDesigner> timegraphs;

		private ImageOptions imageOptions;

		private PageList pageList;

		private bool forSummary;

		private bool isSyncing;

		private LicenseStatusMode effectiveMode;

		private IPingServer pingServer;

		private Func<int> getControlHeight;

		private float lastScale;

		private MethodDesigner canShowTimegraph;

		private bool CanShowJitter()
		{
			if (EffectiveMode == LicenseStatusMode.Professional)
			{
				if (pageList.bvo.ShowJitterGraphs)
				{
					// Height is split over the existing graphs plus the one being added; for
					// example, 600 split over 2 graphs plus 1 gives 200, and jitter is shown only
					// if 200 is at least JitterHideHeight.
					return GetControlHeight() / (timegraphs.Count + 1) >= pageList.bvo.JitterHideHeight;
				}
			}
			// Jitter graphs need the Professional licence level and the ShowJitterGraphs option,
			// as well as room.
			return false;
		}

		private NodeDesigner CreateTimegraph(IHost host, string collectorId)
		{
			NodeDesigner nodeDesigner = new NodeDesigner
			{
				IsJitterEnabled = CanShowJitter
			};
			nodeDesigner.cap = ReplaceRegistry;
			ICollector collectorByID = pingServer.GetCollectorByID(collectorId);
			if (collectorByID == null)
			{
				// With no collector for the id, nothing is stored or announced and callers get
				// null.
				return null;
			}
			nodeDesigner.ReplaceRegistry(collectorByID, host, imageOptions, pageList.bvr, EffectiveMode);
			int height = ccb?.Invoke(host, collectorId) ?? 0;
			nodeDesigner.ReplaceRegistry += OnTimegraphError;
			nodeDesigner.ReplaceRegistry = height;
			nodeDesigner.ReplaceRegistry += delegate
			{
				JoinNode();
			};
			nodeDesigner.ReplaceRegistry += CloseTimegraph;
			if (ccb != null)
			{
				// Opening a graph can change the heights the callback picks for the others, so
				// every existing graph is asked again; a zero result leaves its height as is.
				foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
				{
					try
					{
						ICollector collector = item.Value?.ReplaceRegistry;
						string id = collector == null ? ContextCollection.addressHandle : collector.CollectorId;
						int num = ccb(item.Key, id);
						if (num != 0)
						{
							item.Value.ReplaceRegistry = num;
						}
					}
					catch (Exception obj)
					{
						// A failing height callback for one graph is reported and the loop goes on
						// to the rest.
						ErrorOccurred?.Invoke(obj);
					}
				}
			}
			// The key map is only filled when the graph was really added, so a lost race does not
			// leave a key pointing at an untracked host.
			if (timegraphs.TryAdd(host, nodeDesigner))
			{
				hostsByKey.TryAdd(NodeDesigner.ExitOptions(collectorId, host.HostID), host);
			}
			Action<LineHelper> obj2 = TimegraphsChanged;
			if (obj2 != null)
			{
				obj2(new LineHelper
				{
					NewTimeGraphVM = nodeDesigner,
					CollectorID = collectorId,
					HostID = host.HostID,
					TimegraphAdded = true
				});
			}
			return nodeDesigner;
		}

		private void CloseTimegraph(NodeDesigner node)
		{
			fcv(node.Host);
		}

		private void OnTimegraphError(Exception error)
		{
			ErrorOccurred?.Invoke(error);
		}

		private static int GetDefaultControlHeight()
		{
			// Zero height until a real height source is set, so CanShowJitter hides jitter unless
			// JitterHideHeight is zero or less.
			return 0;
		}

		public StreamManager(IPingServer server, PageList pages, bool isForSummary, LicenseStatusMode licenseMode)
		{
			hostsByKey = new ConcurrentDictionary<string, IHost>();
			timegraphs = new ConcurrentDictionary<IHost, NodeDesigner>();
			imageOptions = new ImageOptions();
			getControlHeight = GetDefaultControlHeight;
			canShowTimegraph = AllowAllTimegraphs;
			pingServer = server;
			pageList = pages;
			ForSummary = isForSummary;
			EffectiveMode = licenseMode;
		}

		public void ReplaceRegistry()
		{
			foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
			{
				item.Value.ReplaceSolution();
			}
		}

		public void JoinNode()
		{
			ExitOptions();
		}

		public void ExitOptions()
		{
			foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
			{
				item.Value.HideOptions();
			}
			// Graphs are hidden before the map is cleared; the host key map is not cleared here.
			timegraphs.Clear();
		}

		public void ReplaceRegistry(NodeDesigner designer, DateTime viewTime)
		{
			ReplaceRegistry(designer, viewTime, TimeSpan.Zero);
		}

		public void ReplaceRegistry(NodeDesigner designer, DateTime viewTime, TimeSpan span)
		{
			// Re-entry guard: setting a graph's window can raise events that call back here, so a
			// nested call returns at once instead of looping.
			if (isSyncing)
			{
				return;
			}
			isSyncing = true;
			// While following, the shared view time is left alone so incoming trace data keeps
			// driving it; only the span is stored.
			if (!pageList.bvr.JoinNode)
			{
				pageList.bvr.ExitOptions = viewTime;
			}
			pageList.bvr.ReplaceRegistry = span;
			try
			{
				foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
				{
					if (pageList.bvr.JoinNode)
					{
						if (IconStack.ReplaceRegistry(item.Value.OrderXmlFile, DateTime.MinValue))
						{
							item.Value.ReplaceRegistry = item.Value.OrderXmlFile;
						}
						else
						{
							item.Value.ReplaceRegistry = viewTime;
						}
					}
					else
					{
						if (ProjectContext.ReplaceRegistry(viewTime, item.Value.OrderXmlFile) && IconStack.ReplaceRegistry(item.Value.OrderXmlFile, DateTime.MinValue))
						{
							item.Value.ReplaceRegistry = item.Value.OrderXmlFile;
						}
						else
						{
							item.Value.ReplaceRegistry = viewTime;
						}
					}
					// A zero span means "keep the current width", so each graph's own span is used
					// and then carried to the graphs after it in the loop.
					if (StreamContext.ReplaceRegistry(span, TimeSpan.Zero))
					{
						span = item.Value.ReplaceRegistry;
					}
					item.Value.ReplaceRegistry = span;
				}
				ViewRangeChanged?.Invoke(BuilderSerializer.ReplaceRegistry(viewTime, span), viewTime);
			}
			finally
			{
				// Reset in finally so an exception from a graph or handler does not leave syncing
				// stuck on and every later window change ignored.
				isSyncing = false;
			}
		}

		private IHost FindHost(string collectorId, int hostId)
		{
			string key = NodeDesigner.ExitOptions(collectorId, hostId);
			IHost value = StoreHelper.addressHandle;
			bool flag = hostsByKey.TryGetValue(key, out value);
			return value;
		}

		public void fcq(IHost host, string collectorId)
		{
			if (timegraphs.ContainsKey(host))
			{
				// Toggles: an open graph is closed, otherwise one is opened if allowed.
				fcv(host);
			}
			else
			{
				NodeDesigner nodeDesigner = JoinNode(host, collectorId);
			}
		}

		public NodeDesigner JoinNode(IHost host, string collectorId)
		{
			if (timegraphs.TryGetValue(host, out var value))
			{
				return value;
			}
			// Graphs are only created when the CanShowTimegraph filter allows them; by default it
			// allows all.
			if (CanShowTimegraph(host, collectorId))
			{
				return CreateTimegraph(host, collectorId);
			}
			return null;
		}

		/// <summary>
		/// Returns whichever graph enumerates first, or null when there are none; the order is not
		/// defined.
		/// </summary>
		public NodeDesigner fcl()
		{
			foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
			{
				return item.Value;
			}
			return null;
		}

		public NodeDesigner ReplaceRegistry(IHost host)
		{
			if (!timegraphs.TryGetValue(host, out var designer))
			{
				designer = ImageScope.addressHandle;
			}
			return designer;
		}

		public NodeDesigner ReplaceRegistry(int hostId, string collectorId)
		{
			return timegraphs.Values.FirstOrDefault((NodeDesigner node) => node.Host.HostID == hostId && LineDesigner.ReplaceRegistry(node.ReplaceRegistry.CollectorId, collectorId));
		}

		public bool fcu(IHost host)
		{
			if (host == null)
			{
				return false;
			}
			return timegraphs.ContainsKey(host);
		}

		public bool fcw(int hostId, string collectorId)
		{
			return timegraphs.Any((KeyValuePair<IHost, NodeDesigner> pair) => pair.Value.Host.HostID == hostId && LineDesigner.ReplaceRegistry(pair.Value.ReplaceRegistry.CollectorId, collectorId));
		}

		public void fcx(int hostId, string collectorId)
		{
			KeyValuePair<IHost, NodeDesigner> keyValuePair = timegraphs.FirstOrDefault((KeyValuePair<IHost, NodeDesigner> pair) => pair.Key.HostID == hostId && LineDesigner.ReplaceRegistry(pair.Value.ReplaceRegistry.CollectorId, collectorId));
			if (keyValuePair.Key != null)
			{
				fcv(keyValuePair.Key);
			}
		}

		public void fcv(IHost host)
		{
			if (timegraphs.ContainsKey(host))
			{
				// Hidden before removal so it stops drawing before listeners hear it is gone.
				timegraphs[host].HideOptions();
				timegraphs.TryRemove(host, out var keyToRemove);
				hostsByKey.TryRemove(keyToRemove.Key, out var key);
				TimegraphsChanged?.Invoke(new LineHelper
				{
					TimegraphAdded = false,
					HostID = host.HostID,
					CollectorID = keyToRemove.ReplaceRegistry.CollectorId
				});
			}
		}

		public List<IHost> fcm()
		{
			List<IHost> list = new List<IHost>();
			foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
			{
				list.Add(item.Value.Host);
			}
			return list;
		}

		public ICollection<NodeDesigner> fcn()
		{
			// This is a live view of the map, not a snapshot, so it changes as graphs open and
			// close.
			return timegraphs.Values;
		}

		public void ReplaceRegistry(ITraceEventArgs traceArgs, bool follow = true)
		{
			IHost host = FindHost(traceArgs.CollectorID, traceArgs.HostID);
			if (host == null)
			{
				return;
			}
			if (!timegraphs.TryGetValue(host, out var value))
			{
				return;
			}
			if (follow && pageList.bvr.JoinNode)
			{
				// Zero means no hop has been seen yet, so the first trace's hop number is taken.
				if (value.ReplaceRegistry == 0)
				{
					value.ReplaceRegistry = traceArgs.HopNumber;
				}
				bool flag = value.fcj(MenuItemHelper.ReplaceRegistry(traceArgs.TraceDate, value.ReplaceRegistry - traceArgs.TraceInterval.Ticks));
				// Newer data moves the graph's latest time and window forward and tells listeners
				// the view followed it; otherwise it may just need a redraw.
				if (EmulatorScope.ReplaceRegistry(traceArgs.TraceDate, value.OrderXmlFile))
				{
					value.ReplaceRegistry = traceArgs.HopNumber;
					value.OrderXmlFile = traceArgs.TraceDate;
					value.ReplaceRegistry = value.OrderXmlFile;
					ViewFollowed?.Invoke(value.JoinNode, value.ReplaceRegistry);
				}
				else if (flag)
				{
					value.PrintEmulator();
				}
			}
			else if (ProjectContext.ReplaceRegistry(traceArgs.TraceDate, value.OrderXmlFile))
			{
				value.OrderXmlFile = traceArgs.TraceDate;
			}
		}

		public float ReplaceRegistry(NodeDesigner designer)
		{
			if (pageList != null)
			{
				// A setting of -2 means one shared scale taken from the first graph, in sort
				// order, with a positive sample time; summary views keep their own scale.
				if (pageList.bvo.ScaleSampleTimesMS == -2 && !ForSummary)
				{
					float num = 0f;
					foreach (NodeDesigner current in timegraphs.Values.OrderByDescending(GetSortOrder))
					{
						if (current.JoinNode > 0f)
						{
							num = current.JoinNode;
							break;
						}
					}
					if (num <= 0f)
					{
						// Falls back to 10 ms when no graph has a positive sample time yet.
						num = 10f;
					}
					// Other graphs are rebuilt only when the shared scale really changed, and the
					// asking graph is left out since it is already drawing.
					if (lastScale != num)
					{
						lastScale = num;
						foreach (NodeDesigner other in timegraphs.Values.Where((NodeDesigner node) => node != designer).OrderByDescending(GetRedrawOrder))
						{
							other.BuildDomain();
						}
					}
					return num;
				}
			}
			// A positive setting is a fixed scale in milliseconds used by all graphs.
			if (pageList != null && pageList.bvo.ScaleSampleTimesMS > 0)
			{
				return pageList.bvo.ScaleSampleTimesMS;
			}
			float num2 = designer.JoinNode;
			float result;
			// Otherwise each graph uses its own sample time, or 10 ms when it has none.
			if (num2 <= 0f)
			{
				result = 10f;
			}
			else
			{
				result = num2;
			}
			return result;
		}

		public void ReplaceRegistry(TimeSpan span)
		{
			if (isSyncing)
			{
				return;
			}
			isSyncing = true;
			try
			{
				foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
				{
					item.Value.ReplaceRegistry = span;
				}
			}
			finally
			{
				isSyncing = false;
			}
		}

		public void OrderXmlFile()
		{
			foreach (KeyValuePair<IHost, NodeDesigner> item in timegraphs)
			{
				item.Value.OrderXmlFile();
			}
		}

		public MethodDesigner CanShowTimegraph
		{
			get
			{
				return canShowTimegraph;
			}
			set
			{
				canShowTimegraph = value;
			}
		}

		public int Count
		{
			get
			{
				return timegraphs.Count;
			}
		}

		public bool ForSummary
		{
			get
			{
				return forSummary;
			}
			private set
			{
				forSummary = value;
			}
		}

		public LicenseStatusMode EffectiveMode
		{
			get
			{
				return effectiveMode;
			}
			private set
			{
				effectiveMode = value;
			}
		}

		public Func<int> GetControlHeight
		{
			get
			{
				return getControlHeight;
			}
			set
			{
				getControlHeight = value;
			}
		}

		public bool HasTimegraphs
		{
			get
			{
				return timegraphs.Count > 0;
			}
		}

		private static bool AllowAllTimegraphs(IHost host, string collectorId)
		{
			return true;
		}

		private static int GetSortOrder(NodeDesigner node)
		{
			return node.ReplaceRegistry;
		}

		private static int GetRedrawOrder(NodeDesigner node)
		{
			return node.ReplaceRegistry;
		}

		public delegate void Method(DateTime ViewLeftTime, DateTime ViewRightTime);

		public delegate void DialogInvoker(DateTime ViewLeftTime, DateTime ViewRightTime);

		public delegate int FormConverter(IHost host, string collectorID);
	}
}
