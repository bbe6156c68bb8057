/*
 * Keeps one AddinConverter per host in a concurrent dictionary, plus a second index from a
 * collector/host key to the host, which routes incoming trace events to the right model.
 * CreateViewModel builds a model on demand and wires its load-error, view-change and close events
 * back into this class. SetTimeSpan and SetViewTime push a view period or end time into every
 * model under an `updating` guard, so nested calls made during the loop are ignored.
 * GetLatencyScale gives every model a common latency axis. The class reports additions, removals,
 * view changes and errors through its events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class PluginStack
	{
		/// <summary>
		/// Supplies the HopNumber for a host/collector pair. When it is set, CreateViewModel also
		/// recomputes the HopNumber of every model that already exists.
		/// </summary>
		public delegate int TribeProvider(IHost host, string collectorID);
		public delegate void ViewRangeStartedHandler(DateTime ViewLeftTime, DateTime ViewRightTime);
		public delegate void ViewTimeChangedHandler(DateTime ViewLeftTime, DateTime ViewRightTime);
		private ViewTimeChangedHandler viewTimeChanged;
		private Action<AspectHelper> timeGraphChanged;
		public TribeProvider GetTribe;
		private ViewRangeStartedHandler viewRangeStarted;
		private TemplateDesigner userError;
		/// <summary>
		/// Keys come from AddinConverter.MakeKey(collectorId, hostId). An entry is added only when
		/// the host's model is stored in viewModels, and RemoveHost removes it again.
		/// </summary>
		private ConcurrentDictionary<string, IHost> hostsByKey = new ConcurrentDictionary<string, IHost>();
		private ConcurrentDictionary<IHost, AddinConverter> viewModels = new ConcurrentDictionary<IHost, AddinConverter>();
		/// <summary>
		/// The one timeline object passed to every model's Initialize. OnViewTimeChanged sets its
		/// Interval.
		/// </summary>
		private RegistryCollection sharedTimeline = new RegistryCollection();
		private ActionSite addinView;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool forSummary;
		/// <summary>
		/// Re-entrancy guard shared by SetTimeSpan and SetViewTime. While it is true, both return
		/// at once.
		/// </summary>
		private bool updating;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private LicenseStatusMode effectiveMode;
		private IPingServer pingServer;
		private AspectHelper aspect = new AspectHelper();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Func<int> getControlHeight = () => 0;

		/// <summary>
		/// The last shared scale computed in the -2 scaling mode. Other models are notified only
		/// when this value changes.
		/// </summary>
		private float lastMaxScale;
		/// <summary>
		/// ForSummary and EffectiveMode are set only here and have private setters, so they stay
		/// fixed for the instance's lifetime.
		/// </summary>
		public PluginStack(IPingServer controller, ActionSite addinview, bool forsummary, LicenseStatusMode mode)
		{
			pingServer = controller;
			addinView = addinview;
			ForSummary = forsummary;
			EffectiveMode = mode;
		}

		/// <summary>
		/// Each accessor reads the current delegate, builds the combined or removed delegate, and
		/// swaps it in with Interlocked.CompareExchange. If another thread changed the field in
		/// between, the loop retries with the newer value, so concurrent subscriptions are not
		/// lost. The other three events use the same loop.
		/// </summary>
		public event ViewTimeChangedHandler ViewTimeChanged
		{
			add
			{
				ViewTimeChangedHandler componentClosure2;
				ViewTimeChangedHandler componentClosure = viewTimeChanged;
				do
				{
					componentClosure2 = componentClosure;
					componentClosure = Interlocked.CompareExchange(ref viewTimeChanged, (ViewTimeChangedHandler)(object)Delegate.Combine((Delegate)componentClosure2, (Delegate)value), componentClosure);
				}
				while (componentClosure != componentClosure2);
			}
			remove
			{
				ViewTimeChangedHandler componentClosure2;
				ViewTimeChangedHandler componentClosure = viewTimeChanged;
				do
				{
					componentClosure2 = componentClosure;
					componentClosure = Interlocked.CompareExchange(ref viewTimeChanged, (ViewTimeChangedHandler)(object)Delegate.Remove((Delegate)componentClosure2, (Delegate)value), componentClosure);
				}
				while (componentClosure != componentClosure2);
			}
		}
		public event Action<AspectHelper> TimeGraphChanged
		{
			add
			{
				Action<AspectHelper> eventHandler = timeGraphChanged;
				Action<AspectHelper> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					Action<AspectHelper> value2 = (Action<AspectHelper>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref timeGraphChanged, value2, eventHandler);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				Action<AspectHelper> eventHandler = timeGraphChanged;
				Action<AspectHelper> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					Action<AspectHelper> value2 = (Action<AspectHelper>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref timeGraphChanged, value2, eventHandler);
				}
				while (eventHandler != eventHandler2);
			}
		}
		public event ViewRangeStartedHandler ViewRangeStarted
		{
			add
			{
				ViewRangeStartedHandler treeViewClosure2;
				ViewRangeStartedHandler treeViewClosure = viewRangeStarted;
				do
				{
					treeViewClosure2 = treeViewClosure;
					treeViewClosure = Interlocked.CompareExchange(ref viewRangeStarted, (ViewRangeStartedHandler)(object)Delegate.Combine((Delegate)treeViewClosure2, (Delegate)value), treeViewClosure);
				}
				while (treeViewClosure != treeViewClosure2);
			}
			remove
			{
				ViewRangeStartedHandler treeViewClosure2;
				ViewRangeStartedHandler treeViewClosure = viewRangeStarted;
				do
				{
					treeViewClosure2 = treeViewClosure;
					treeViewClosure = Interlocked.CompareExchange(ref viewRangeStarted, (ViewRangeStartedHandler)(object)Delegate.Remove((Delegate)treeViewClosure2, (Delegate)value), treeViewClosure);
				}
				while (treeViewClosure != treeViewClosure2);
			}
		}
		public event TemplateDesigner UserError
		{
			add
			{
				TemplateDesigner eventHandler2;
				TemplateDesigner eventHandler = userError;
				do
				{
					eventHandler2 = eventHandler;
					eventHandler = Interlocked.CompareExchange(ref userError, (TemplateDesigner)Delegate.Combine(eventHandler2, value), eventHandler);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				TemplateDesigner eventHandler2;
				TemplateDesigner eventHandler = userError;
				do
				{
					eventHandler2 = eventHandler;
					eventHandler = Interlocked.CompareExchange(ref userError, (TemplateDesigner)Delegate.Remove(eventHandler2, value), eventHandler);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public int Count => viewModels.Count;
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
		/// <summary>
		/// Calls RequestReload on every stored model. No model is removed.
		/// </summary>
		public void CloseTextFiles()
		{
			foreach (KeyValuePair<IHost, AddinConverter> data in viewModels)
			{
				data.Value.RequestReload();
			}
		}
		public void Reset()
		{
			ClearAll();
		}
		/// <summary>
		/// Each model is shut down before the dictionary is emptied. hostsByKey keeps its entries,
		/// so FindHost can still resolve a host, but AddTraceEvent then drops the event because no
		/// model exists for it.
		/// </summary>
		public void ClearAll()
		{
			foreach (KeyValuePair<IHost, AddinConverter> data in viewModels)
			{
				data.Value.Shutdown();
			}
			viewModels.Clear();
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
		/// <summary>
		/// Returns null when the collector id is unknown. This happens before any event is wired or
		/// anything is stored, so the partly configured model is simply dropped.
		/// </summary>
		private AddinConverter CreateViewModel(IHost h, string collectorid)
		{
			int? num = null;
			AddinConverter viewmodel = new AddinConverter();
			// Evaluated on every call, not once. Jitter is shown only in Professional mode with
			// ShowJitterGraphs on, and only when the control height divided by (model count + 1)
			// reaches JitterHideHeight. This is integer division: with a height of 600 and 2
			// models, 600 / 3 = 200.
			viewmodel.IsJitterEnabled = () => EffectiveMode == LicenseStatusMode.Professional && addinView.dhf.ShowJitterGraphs && GetControlHeight() / (viewModels.Count + 1) >= addinView.dhf.JitterHideHeight;
			viewmodel.MaxLatencyProvider = GetLatencyScale;
			ICollector collector = pingServer.GetCollectorByID(collectorid);
			if (collector == null)
			{
				return null;
			}
			viewmodel.Initialize(collector, h, sharedTimeline, addinView.dhi, EffectiveMode);
			if (GetTribe == null)
			{
				// Without a GetTribe provider, num is filled through this call. If it stays null,
				// the tribe falls back to 0 below.
				StoreSet.IncreaseConfig(ref num);
			}
			else
			{
				num = GetTribe(h, collectorid);
			}
			int tribe = num ?? 0;
			viewmodel.LoadFailed += new TemplateDesigner(OnUserError);
			viewmodel.HopNumber = tribe;
			viewmodel.ViewChanged += new AddinConverter.OptionsSet(OnViewTimeChanged);
			viewmodel.HostActionRequested += new Action<AddinConverter>(OnCloseRequested);
			if (GetTribe != null)
			{
				// Recomputes the HopNumber of every existing model through GetTribe. A model
				// without a collector passes MethodEditor.managerMap as its id. An exception for
				// one model is reported through UserError, and the loop goes on with the rest.
				foreach (KeyValuePair<IHost, AddinConverter> val in viewModels)
				{
					try
					{
						ICollector valCollector = (val.Value == null) ? null : val.Value.Collector;
						string valCollectorId = (valCollector == null) ? MethodEditor.managerMap : valCollector.CollectorId;
						int tribe2 = GetTribe(val.Key, valCollectorId);
						val.Value.HopNumber = tribe2;
					}
					catch (Exception ex)
					{
						userError?.Invoke(ex);
					}
				}
			}
			// The key index is updated only when this host was actually added, so the two
			// dictionaries stay in step.
			if (viewModels.TryAdd(h, viewmodel))
			{
				hostsByKey.TryAdd(AddinConverter.MakeKey(collectorid, h.HostID), h);
			}
			Action<AspectHelper> addedAddinViewModel = this.timeGraphChanged;
			if (addedAddinViewModel != null)
			{
				addedAddinViewModel(new AspectHelper
				{
					NewTimeGraphVM = viewmodel,
					CollectorID = collectorid,
					HostID = h.HostID,
					TimegraphAdded = true
				});
			}
			return viewmodel;
		}
		/// <summary>
		/// Mode -2 (outside summary view) gives all graphs one scale. It takes the MaxLatency of
		/// the highest-HopNumber model that has a positive value, or 10 if none does. With hops 3,
		/// 2 and 1 holding 0, 45 and 80, the scale is 45.
		/// </summary>
		public float GetLatencyScale(AddinConverter changedmodel)
		{
			if (addinView != null && addinView.dhf.ScaleSampleTimesMS == -2 && !this.ForSummary)
			{
				AddinConverter maxmodel = viewModels.Values.OrderByDescending((AddinConverter model) => model.HopNumber).FirstOrDefault((AddinConverter model) => model.MaxLatency > 0f);
				float maxTime = (maxmodel == null) ? 0f : maxmodel.MaxLatency;
				if (maxTime <= 0f)
				{
					maxTime = 10f;
				}
				// When the shared scale changes, every other model is told to redraw, in
				// descending hop order. The model that asked is skipped, since it receives the
				// value as the return.
				if (lastMaxScale != maxTime)
				{
					lastMaxScale = maxTime;
					foreach (AddinConverter model in from model in viewModels.Values
					                                 where model != changedmodel
					                                 orderby model.HopNumber descending
					                                 select model)
					{
						model.RaiseMaxLatencyChanged();
					}
				}
				return maxTime;
			}
			// A positive ScaleSampleTimesMS is a fixed scale used for every graph.
			if (addinView != null && addinView.dhf.ScaleSampleTimesMS > 0)
			{
				return addinView.dhf.ScaleSampleTimesMS;
			}
			float scale = changedmodel.MaxLatency;
			// Written as !(scale > 0) so that zero, negative and NaN values all fall back to 10.
			if (!(scale > 0f))
			{
				return 10f;
			}
			return scale;
		}
		private void OnCloseRequested(AddinConverter vm)
		{
			RemoveHost(vm.Host);
		}
		private void OnUserError(Exception userErrorEvent)
		{
			userError?.Invoke(userErrorEvent);
		}
		/// <summary>
		/// The flag is cleared in finally, so an exception in a model's setter does not leave the
		/// stack stuck ignoring later calls.
		/// </summary>
		public void SetTimeSpan(TimeSpan time)
		{
			if (updating)
			{
				return;
			}
			updating = true;
			try
			{
				foreach (KeyValuePair<IHost, AddinConverter> v in viewModels)
				{
					v.Value.ViewPeriod = time;
				}
			}
			finally
			{
				updating = false;
			}
		}
		public void EnableFunctionAll()
		{
			foreach (KeyValuePair<IHost, AddinConverter> v in viewModels)
			{
				v.Value.RaiseViewChanged();
			}
		}
		public void SetViewTime(AddinConverter changedmodel, DateTime time)
		{
			SetViewTime(changedmodel, time, TimeSpan.Zero);
		}
		/// <summary>
		/// The flag and the dhi fields are set before the try block. Only the per-model loop and
		/// the notification are covered by the finally.
		/// </summary>
		public void SetViewTime(AddinConverter changedmodel, DateTime time, TimeSpan timeShift)
		{
			if (updating)
			{
				return;
			}
			updating = true;
			// When dhi is not auto-scrolling, the shared timeline takes
			// the requested time. When it is, each graph below keeps its own valid end time where
			// it has one.
			if (!addinView.dhi.AutoScroll)
			{
				addinView.dhi.CustomEnd = time;
			}
			addinView.dhi.CustomPeriod = timeShift;
			try
			{
				foreach (KeyValuePair<IHost, AddinConverter> item in viewModels)
				{
					// In auto-scroll mode, a model keeps its own MostRecentTime when that value
					// passes the check against DateTime.MinValue. Otherwise it takes the requested
					// time.
					if (addinView.dhi.AutoScroll)
					{
						if (AspectCollection.IncreaseConfig(item.Value.MostRecentTime, DateTime.MinValue))
						{
							item.Value.ViewRightTime = item.Value.MostRecentTime;
						}
						else
						{
							item.Value.ViewRightTime = time;
						}
					}
					else if (MethodLoader.IncreaseConfig(time, item.Value.MostRecentTime) && AspectCollection.IncreaseConfig(item.Value.MostRecentTime, DateTime.MinValue))
					{
						item.Value.ViewRightTime = item.Value.MostRecentTime;
					}
					else
					{
						item.Value.ViewRightTime = time;
					}
					// timeShift is reassigned here. A period taken from one model's ViewPeriod
					// carries into the following models and into the ViewTimeChanged arguments.
					if (ControlTable.IncreaseConfig(timeShift, TimeSpan.Zero))
					{
						timeShift = item.Value.ViewPeriod;
					}
					item.Value.ViewPeriod = timeShift;
				}
				if (viewTimeChanged != null)
				{
					// The left edge is derived from the end time and the period. The right edge is
					// the requested time itself.
					viewTimeChanged(DomainQueue.IncreaseConfig(time, timeShift), time);
				}
			}
			finally
			{
				updating = false;
			}
		}
		/// <summary>
		/// Runs when a model reports a view change. Auto-scroll is recomputed only when both of the
		/// model's times pass the MinValue check. The shared interval is updated, and the change is
		/// then spread to every model, including the one that raised it.
		/// </summary>
		private void OnViewTimeChanged(AddinConverter changedmodel, DateTime time, TimeSpan timeShift)
		{
			if (AspectCollection.IncreaseConfig(changedmodel.MostRecentTime, DateTime.MinValue) && AspectCollection.IncreaseConfig(changedmodel.ViewRightTime, DateTime.MinValue))
			{
				addinView.dhi.AutoScroll = DomainResolver.IncreaseConfig(changedmodel.ViewRightTime, changedmodel.MostRecentTime);
			}
			sharedTimeline.Interval = timeShift;
			SetViewTime(changedmodel, time, timeShift);
		}
		/// <summary>
		/// Builds the same key that CreateViewModel stores. Returns null when no host is indexed
		/// under it.
		/// </summary>
		private IHost FindHost(string collectorID, int hostID)
		{
			string hostKey = AddinConverter.MakeKey(collectorID, hostID);
			IHost host = null;
			hostsByKey.TryGetValue(hostKey, out host);
			return host;
		}
		/// <summary>
		/// Adds the host's model when it is missing and removes it when present. The created model
		/// is not returned, and creation yields nothing when the collector is unknown.
		/// </summary>
		public void ToggleHost(IHost h, string collectorid)
		{
			if (viewModels.ContainsKey(h))
			{
				RemoveHost(h);
			}
			else
			{
				AddinConverter viewModel = CreateViewModel(h, collectorid);
			}
		}
		public AddinConverter GetOrCreateViewModel(IHost h, string collectorid)
		{
			AddinConverter viewmodel;
			if (viewModels.TryGetValue(h, out viewmodel))
			{
				return viewmodel;
			}
			// May return null when the collector id does not resolve.
			return CreateViewModel(h, collectorid);
		}
		/// <summary>
		/// Returns whichever entry the enumeration yields first. ConcurrentDictionary does not
		/// define an order, so this is not necessarily the first host added.
		/// </summary>
		public AddinConverter FirstViewModel()
		{
			foreach (KeyValuePair<IHost, AddinConverter> item in viewModels)
			{
				return item.Value;
			}
			return null;
		}
		public AddinConverter GetViewModel(IHost host)
		{
			AddinConverter viewmodel;
			if (!viewModels.TryGetValue(host, out viewmodel))
			{
				// An unknown host yields NodeService.managerMap instead of the dictionary's
				// default value.
				viewmodel = NodeService.managerMap;
			}
			return viewmodel;
		}
		public bool ContainsHost(IHost host)
		{
			// The null check is needed because ConcurrentDictionary.ContainsKey throws on a null
			// key.
			if (host == null)
			{
				return false;
			}
			return viewModels.ContainsKey(host);
		}
		public bool ContainsHost(int hostid, string collectorid)
		{
			// Linear scan over all models. Unlike the dictionary lookup, it matches on host id and
			// collector id, not on the IHost instance.
			return viewModels.Any((KeyValuePair<IHost, AddinConverter> item) => item.Value.Host.HostID == hostid && RegistrySerializer.IncreaseConfig(item.Value.Collector.CollectorId, collectorid));
		}
		public void RemoveHost(int hostid, string collectorid)
		{
			// A failed search returns a default pair whose Key is null, and that case is skipped
			// below.
			KeyValuePair<IHost, AddinConverter> h = viewModels.FirstOrDefault((KeyValuePair<IHost, AddinConverter> item) => item.Key.HostID == hostid && RegistrySerializer.IncreaseConfig(item.Value.Collector.CollectorId, collectorid));
			if (h.Key != null)
			{
				RemoveHost(h.Key);
			}
		}
		/// <summary>
		/// The model is shut down before it leaves both dictionaries. Subscribers then get a
		/// TimegraphAdded = false notice carrying the host and collector ids.
		/// </summary>
		public void RemoveHost(IHost host)
		{
			if (viewModels.ContainsKey(host))
			{
				viewModels[host].Shutdown();
				AddinConverter viewmodel;
				viewModels.TryRemove(host, out viewmodel);
				IHost temp;
				hostsByKey.TryRemove(viewmodel.Key, out temp);
				Action<AspectHelper> removedAddinViewModel = this.timeGraphChanged;
				if (removedAddinViewModel != null)
				{
					removedAddinViewModel(new AspectHelper
					{
						TimegraphAdded = false,
						HostID = host.HostID,
						CollectorID = viewmodel.Collector.CollectorId
					});
				}
			}
		}
		public List<IHost> GetHosts()
		{
			// Built from each model's Host property rather than from the dictionary keys.
			List<IHost> hosts = new List<IHost>();
			foreach (KeyValuePair<IHost, AddinConverter> v in viewModels)
			{
				hosts.Add(v.Value.Host);
			}
			return hosts;
		}
		public ICollection<AddinConverter> GetViewModels()
		{
			return viewModels.Values;
		}
		public bool HasViewModels
		{
			get
			{
				return viewModels.Count > 0;
			}
		}
		public void AddTraceEvent(ITraceEventArgs newEvent, bool forOpenData = true)
		{
			// map an event to the correct IHost/ViewModel pair
			IHost host = FindHost(newEvent.CollectorID, newEvent.HostID);
			if (host == null)
			{
				return;
			}
			AddinConverter viewModel;
			if (!viewModels.TryGetValue(host, out viewModel))
			{
				return;
			}
			// Live data in auto-scroll mode can move the view. An unset HopNumber (0) is first
			// seeded from the event. Then data is trimmed from a date derived from the trace date,
			// TicksPerPoint and the trace interval.
			if (forOpenData && addinView.dhi.AutoScroll)
			{
				if (viewModel.HopNumber == 0)
				{
					viewModel.HopNumber = newEvent.HopNumber;
				}
				bool scrollBeforeStart = viewModel.TrimFrom(ConnectionConverter.IncreaseConfig(newEvent.TraceDate, viewModel.TicksPerPoint - newEvent.TraceInterval.Ticks));
				// When the event passes the check against MostRecentTime, it becomes the model's
				// latest point. The view's right edge follows it, and ViewRangeStarted reports the
				// new range.
				if (DeploymentEventArgs.IncreaseConfig(newEvent.TraceDate, viewModel.MostRecentTime))
				{
					viewModel.HopNumber = newEvent.HopNumber;
					viewModel.MostRecentTime = newEvent.TraceDate;
					viewModel.ViewRightTime = viewModel.MostRecentTime;
					if (viewRangeStarted != null)
					{
						viewRangeStarted(viewModel.ViewLeftTime, viewModel.ViewRightTime);
					}
				}
				else if (scrollBeforeStart)
				{
					viewModel.RequestReload();
				}
			}
			else if (MethodLoader.IncreaseConfig(newEvent.TraceDate, viewModel.MostRecentTime))
			{
				viewModel.MostRecentTime = newEvent.TraceDate;
			}
		}
	}
}
