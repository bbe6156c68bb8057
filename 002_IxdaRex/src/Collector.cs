/*
 * Ties one trace target to the engine, the route builder, the session store and the UI by wiring
 * callbacks and republishing events. The constructor registers packet-response and
 * engine-exception callbacks with the engine under CollectorId. It also subscribes to the route
 * builder and the Hosts collection, so hops, completed cycles and host changes flow back through
 * this class to per-host event objects and to its own public events. The lifecycle runs as
 * follows: while Paused, set a target or open a session, then Start, then Pause or Close. Close
 * cancels the shared token, which also stops the DNS re-resolve timer. Statistics, buckets and CSV
 * export combine aggregated buckets from AggregateStore with raw samples in Entities, under locks
 * on Entities, Entities.Comments, LoadRequests and bucketInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using System.Threading;
using Remoting;

// The default class that implements the ICollector interface. It is the glue
// between app logic and network/storage logic.
//
// It is remoted to allow a single process to host multiple instances.

namespace IxdaRex
{
	[Remoting.HasSurrogateType (typeof (CollectorProxy))]
	public sealed partial class Collector : RemotableService, ICollector
	{
		/// <summary>
		/// Supplies the DNS resolver, the default trace interval, configuration lookup by ID (fad),
		/// server settings and progress lookup (fac).
		/// </summary>
		private FunctionAttribute application;
		/// <summary>
		/// Gets the collector's callbacks in the constructor and a route-builder request on Start
		/// and RefreshEngine, and is addressed by CollectorId in Pause and Close.
		/// </summary>
		private ConfigType engine;
		/// <summary>
		/// Per-host event objects keyed by host ID and created on demand by GetHostEvents; hop and
		/// name-change events reach only hosts that already have an entry. Dispose disposes and
		/// clears them.
		/// </summary>
		private Dictionary<int, ResourceScope> hostEvents;
		/// <summary>
		/// One-shot timer armed by ResolveTargetHost. It is replaced on each resolve and disposed
		/// when DNS mode becomes Disabled or the cancellation token fires.
		/// </summary>
		private Timer dnsTimer;
		/// <summary>
		/// Starts with a fresh random session ID; the constructor can replace the ID and SetSession
		/// can replace the whole session.
		/// </summary>
		private PcitureProvider session = new DialogStream () { SessionID = Guid.NewGuid () };
		/// <summary>
		/// This single instance is shared with the route builder through GetSettings;
		/// SetConfiguration changes it in place with CopyFrom instead of replacing it.
		/// </summary>
		private readonly CollectorSettings settings = new CollectorSettings ();
		/// <summary>
		/// The route builder receives this token; Close and Dispose cancel it, which also runs the
		/// timer-disposal callbacks registered in ResolveTargetHost.
		/// </summary>
		private CancellationTokenSource cancellation = new CancellationTokenSource ();
		private NodeCollection aggregateStore;
		/// <summary>
		/// Whether its get_ReplaceRegistry() is true decides if aggregated buckets are used at all,
		/// and its BucketSize sets the bucket period in the query methods.
		/// </summary>
		private readonly LineToken bucketInfo = new LineToken ();
		private TextFileEditor dnsResolver;
		private List<BitmapConverter> converters = new List<BitmapConverter> ();

		/// <summary>
		/// CollectorId is read from the base ContractID before the route builder is built, because
		/// the route builder receives it as an argument.
		/// </summary>
		public Collector(FunctionAttribute application, ConfigType engine, IServerTransport transport, string sessionId = null) : base(transport, ContextTree.ReplaceRegistry(58980), false) {
			// A supplied ID must be Guid text, because Guid.Parse throws FormatException
			// otherwise; null keeps the random ID from the field initializer.
			if (sessionId != null) {
                session.set_SessionID(Guid.Parse(sessionId));
			}
			this.application = application;
			dnsResolver = application.DnsResolver;
			CollectorId = base.ContractID;
			// GetSettings is passed as a delegate, so the route builder always reads the current
			// contents of the shared settings object.
			RouteBuilder = new MenuItemSettings (Entities, Hosts, engine, CollectorId, application.DefaultTraceInterval, new Func<CollectorSettings> (GetSettings), cancellation.Token);
			RouteBuilder.add_ReplaceRegistry (new EventHandler<SolutionSite> (this.OnTraceCycleCompleted));
			RouteBuilder.add_ReplaceRegistry (new Action<Exception> (this.OnRouteBuilderError));
			RouteBuilder.aui += new PathSet (this.OnNextTraceStarted);
			RouteBuilder.auj += new MethodInvoker (this.OnTraceHop);
			Hosts.HostNameChanged += new IconSerializer (this.OnHostNameChanged);
			Hosts.HostCreated += new Action<ViewToken> (this.OnHostCreated);
			this.engine = engine;
			// Registers under CollectorId, so each packet response and engine exception for this
			// collector comes back to OnPacketResponse or OnEngineException.
			engine.ReplaceRegistry (CollectorId, new ComponentSerializer () {
				PacketResponseCallback = new Action<PacketInformation> (this.OnPacketResponse),
				EngineContextExceptionCallback = new Action<Exception> (this.OnEngineException)
			});
			hostEvents = new Dictionary<int, ResourceScope> ();
		}
		/// <summary>
		/// Besides building routes, this object holds the collector's status (auk) and trace
		/// interval, and it receives popular routes in OpenSession.
		/// </summary>
		public MenuItemSettings RouteBuilder { get; private set; }

		public DateTime StoppedAt { get; set; }

		public bool RequiresImportToStart { get; set; }

		public CollectorSettings Settings {
			get { 
				return settings;
			}
		}

		public ActionTable AggregateRequests { get; set; }

		/// <summary>
		/// Built on first read from AggregateRequests and the session's DbID, then cached,
		/// including across SetSession. AggregateRequests must be set before the first read.
		/// </summary>
		public NodeCollection AggregateStore {
			get {
				return aggregateStore ?? (aggregateStore = AggregateRequests.BuildDomain (Session.get_DbID ()));
			}
		}

		public bool EntireDataAggregationRequired { get; set; }

		public PcitureProvider Session {
			get {
				return session;
			}
		}

		/// <summary>
		/// Detaches both handlers from the old session and calls its BuildDomain before attaching
		/// them to the new one. Removal works with new delegate instances because delegate equality
		/// compares target and method.
		/// </summary>
		public void SetSession (PcitureProvider newSession) {
			if (session != null) {
				session.remove_JoinNode (new Action (OnSessionReady));
				session.remove_ReplaceRegistry (new EditorProvider (this.ReplaceRegistry));
				session.BuildDomain ();
			}
			session = newSession;
			session.add_JoinNode (new Action (OnSessionReady));
			session.add_ReplaceRegistry (new EditorProvider (this.ReplaceRegistry));
		}

		public string SessionID {
			get {
				return GetSessionGuid ().ToString ();
			}
		}

		public Guid GetSessionGuid () {
			return session.get_SessionID ();
		}

		public string OriginalTarget {
			get {
				return session.get_OriginalTarget ();
			}
		}

		String collectorId = string.Empty;
		public string CollectorId {
			get { return collectorId; }
			private set { collectorId = value; }
		}

		String configurationId;
		public string ConfigurationID {
			get { return configurationId; }
			private set { configurationId = value; }
		}

		DateTime firstStartedAt;
		public DateTime FirstStartedAt {
			get { return firstStartedAt;}
			set { firstStartedAt = value; }
		}

		/// <summary>
		/// Status lives on the route builder. It reads as Closed only while RouteBuilder is null,
		/// which happens before the constructor assigns it.
		/// </summary>
		public CollectorStatus Status {
			get {
				return RouteBuilder?.auk ?? CollectorStatus.Closed;
			}
			set {
				RouteBuilder.auk = value;
			}
		}

		public CollectorStatus GetStatus () {
			return Status;
		}

		public bool IsRunning {
			get {
				return Status == CollectorStatus.Running;
			}
		}

		public String GetConfigurationName ()
		{
			return application.fad (ConfigurationID).Name;
		}

		/// <summary>
		/// Completes synchronously; the name lookup runs on the calling thread.
		/// </summary>
		public Task<string> GetConfigurationNameAsync () {
			return Task.FromResult (GetConfigurationName ());
		}

		public String GetConfigurationID ()
		{
			return ConfigurationID;
		}

		public TimeSpan GetTraceInterval () {
			return RouteBuilder.TraceInterval;
		}

		public DatabaseEventArgs Entities { get; private set; } = new DatabaseEventArgs ();

		public Hosts Hosts { get; private set; } = new Hosts ();

		public ViewToken TargetHost {
			get {
				return Hosts.TargetHost;
			}
		}

		/// <summary>
		/// Explicit ICollector implementation that exposes the same target host as the IHost
		/// interface type.
		/// </summary>
		Seldevel.Model.IHost ICollector.TargetHost {
			get {
				return TargetHost;
			}
		}

		public event PackageSite HostHasAlertChanged;
		public event MethodInvoker TraceHopEvent;
		public event BookmarkResolver PersistenceModeChanged;
		public event ViewFactory DynamicDnsModeChanged;
		public event XmlFileToken TracingComplete;
		public event ActivityType StatusChanged;
		public event VectorConverter CommentsChanged;
		public event WindowList TargetHostChanged;
		public event IconSerializer HostNameChanged;
		public event Action<Collector, ViewToken> HostCreated;
		public event PathSet NextTraceStarted;
		public event DialogSet TraceError;
		public event Action<Exception> EngineError;

		public event MenuItemSerializer ConfigurationChanged;
		public event ToolboxManager TraceIntervalChanged;
		public event Action<string> UINotice;

		public TimeSpan TraceInterval {
			get {
				return RouteBuilder.TraceInterval;
			}
			set {
				RouteBuilder.TraceInterval = value;
			}
		}

		/// <summary>
		/// Engine exceptions reach the UI only as message text, and they are dropped when nothing
		/// subscribes to UINotice.
		/// </summary>
		private void OnEngineException (Exception a) {
			if (UINotice == null)
				return;
			UINotice (a.Message);
		}

		/// <summary>
		/// Raises a UI notice only for timed-out or non-participating responses that carry a
		/// refusal message; every response is still passed to the route builder.
		/// </summary>
		private void OnPacketResponse (PacketInformation a) {
			if (a.IsTimeoutOrNotParticipating && a.RefusedMessage != null) {
				if (UINotice != null)
					UINotice (a.RefusedMessage);
			}
			RouteBuilder.ReplaceRegistry (a);
		}

		/// <summary>
		/// Returns true only if at least one UINotice subscriber received the message.
		/// </summary>
		public bool SendUINotice (string a) {
			if (UINotice != null) {
				UINotice (a);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Republishes the Hosts event with this collector as the first argument, so subscribers
		/// that watch several collectors can tell them apart.
		/// </summary>
		private void OnHostCreated (ViewToken a) {
			if (HostCreated == null)
				return;
			HostCreated (this, a);
		}

		/// <summary>
		/// Alert flags by host ID. A missing entry reads as false in HostHasAlert.
		/// </summary>
		private Dictionary<int, bool> hostAlerts = new Dictionary<int, bool> ();
		/// <summary>
		/// Time-ordered record of sample load requests, trimmed and appended under its own lock in
		/// EnsureSampleRangeLoaded.
		/// </summary>
		public List<SampleLoadRequest> LoadRequests = new List<SampleLoadRequest>();
		/// <summary>
		/// Aggregates are used only when ticksPerPoint × 2 is at least the bucket size. With
		/// 60-second buckets, 20-second points give 40 &lt; 60, so raw samples are used; 30-second
		/// points give 60, so aggregates are used.
		/// </summary>
		private static double bucketSizeFactor = 2.0;

		public bool HostHasAlert (int hostID)
		{
			bool result = false;
			hostAlerts.TryGetValue (hostID, out result);
			return result;
		}

		/// <summary>
		/// Raises HostHasAlertChanged only when the flag is new or different. Setting false for a
		/// host with no entry still raises it once, because TryGetValue fails.
		/// </summary>
		public void SetHostHasAlert (int hostID, bool hasAlert) {
			Seldevel.Model.IHost host = GetHost (hostID);
			bool c;
			if (!hostAlerts.TryGetValue (hostID, out c) || c != hasAlert) {
				hostAlerts[hostID] = hasAlert;
				if (HostHasAlertChanged != null)
					HostHasAlertChanged (new HostHasAlertChangedArgs () {
						HostID = hostID,
						HasAlert = hasAlert
					});
			}
		}

		/// <summary>
		/// Creates and caches a ResourceScope on the base transport the first time a host is
		/// requested; later calls return the same instance.
		/// </summary>
		public IHostEvents GetHostEvents (int hostID)
		{
			ResourceScope result;
			bool resultResult = hostEvents.TryGetValue (hostID, out result);
			if (null == result) {
				result = new ResourceScope (hostID, Transport);
				hostEvents [hostID] = result;
			}
			return result;
		}

		/// <summary>
		/// Passes hosts that already have a database ID (DbId &gt; 0) to session.IncreaseDialog,
		/// stamps the collector ID on the arguments, and then notifies the per-host scope before
		/// the public event.
		/// </summary>
		private void OnHostNameChanged (Seldevel.Model.IHostNameResolutionArgs a) {
			ViewToken hostDb = (ViewToken)GetHost (a.HostID);
			if (hostDb.DbId > 0)
				session.IncreaseDialog (hostDb);
			a.CollectorID = CollectorId;
			ResourceScope cidForHostID = null;
			if (hostEvents.TryGetValue (a.HostID, out cidForHostID)) {
				cidForHostID.ExitOptions (a);
			}
			if (HostNameChanged != null)
				HostNameChanged (a);
		}

		/// <summary>
		/// Notification order is per-host scope, then TraceHopEvent, then TracingComplete, the last
		/// only for completing hops. Any exception raised along the way goes to TraceError instead
		/// of back to the route builder.
		/// </summary>
		private void OnTraceHop (ITraceEventArgs a) {
			try {
				a.CollectorID = CollectorId;
				ResourceScope cidForHostID = null;
				if (hostEvents.TryGetValue (a.HostID, out cidForHostID)) {
					cidForHostID.ExitOptions (a);
				}
				if (TraceHopEvent != null) {
					TraceHopEvent (a);
				}
				if (a.TraceComplete) {
					if (TracingComplete != null)
						TracingComplete (a);
				}
			} catch (Exception ex) {
                TraceError (ex);
			}
		}

		/// <summary>
		/// SetSession hooks this to the session's JoinNode event.
		/// </summary>
		private void OnSessionReady () {
			ReplaceRegistry (RegistryLayout.addressHandle);
		}

		/// <summary>
		/// Summarises the samples for host b into one bucket stamped c. Non-negative latencies
		/// count as received and update the running average, minimum and maximum, where −1 means
		/// unset. Values that JoinNode accepts count as sent and lost, and values that HideBookmark
		/// accepts mark the bucket as non-participating. A sample with no latency for the host
		/// takes the sentinel idHeader. Jitter is the mean absolute change between consecutive
		/// latencies.
		/// </summary>
		private SymbolInvoker BuildBucket (IEnumerable<SolutionSite> a, ViewToken b, DateTime c) {
			SymbolInvoker d = new SymbolInvoker (c);
			d.HostDbId = b.DbId;
			float latency = -1;
			int num = 0;
			double num2 = 0.0;
			// For an array segment, the latency of the element just before the segment seeds the
			// previous value, so the first sample's change can count toward jitter.
			if (a is ArraySegment<SolutionSite>) {
				ArraySegment<SolutionSite> arraySegment = (ArraySegment<SolutionSite>)a;
				if (arraySegment.Offset > 0 && !arraySegment.Array [arraySegment.Offset - 1].ReplaceRegistry (b, out latency))
					latency = -1f;
				if (latency >= 0f)
					num++;
			}
			foreach (SolutionSite current in a) {
				float num3;
				if (!current.ReplaceRegistry (b, out num3)) {
					num3 = ToolboxQueue.idHeader;
				}
				d.HasStartStop |= current.IsStartTrace;
				if (num3 >= 0f) {
					d.SentCount++;
					// Incremental mean: when ReceivedCount is 2 and the prior average is 10, a new
					// latency of 14 gives (10×1+14)/2 = 12.
					d.LatencyAverage = (d.LatencyAverage * (float)(d.ReceivedCount - 1) + num3) / (float)d.ReceivedCount;
					if (d.LatencyMaximum == -1f || d.LatencyMaximum < num3)
						d.LatencyMaximum = num3;
					if (d.LatencyMinimum == -1f || d.LatencyMinimum > num3)
						d.LatencyMinimum = num3;
					num++;
					// A change is added only when the previous latency is not excluded by
					// BuildDomain, so gaps after lost samples do not count.
					if (!ToolboxQueue.BuildDomain (latency))
						num2 += (double)Math.Abs ((float)(latency - num3));
				} else if (ToolboxQueue.JoinNode (num3)) {
					d.SentCount++;
					d.LostCount++;
				} else if (ToolboxQueue.HideBookmark (num3)) {
					d.HasNonParticipating = true;
				}
				latency = num3;
			}
			// Divides by received count minus one: differences summing to 7 over 3 received
			// samples give a jitter of 7/2 = 3.5. With one or no received samples, jitter is 0.
			if (num > 0) {
				int num4 = num - 1;
				if (num4 > 0) {
					d.Jitter = Convert.ToSingle (num2 / (double)num4);
				} else {
					d.Jitter = 0f;
				}
			} else {
				d.Jitter = 0f;
			}
			return d;
		}

		/// <summary>
		/// Copies into the existing bucketInfo under its own lock, so readers keep the same object
		/// reference.
		/// </summary>
		public void UpdateBucketInfo (LineToken a) {
			object obj = bucketInfo;
			lock (obj) {
				bucketInfo.ReplaceRegistry (a);
			}
		}

		/// <summary>
		/// Stores each completed cycle through the session. Ad-hoc sessions are then switched to
		/// local persistence once they have run longer than the configured threshold. For example,
		/// with 30 minutes set and a start 31 minutes ago, the switch happens; later cycles no
		/// longer reach this check.
		/// </summary>
		private void OnTraceCycleCompleted (object a, SolutionSite b) {
			if (session == null)
				return;
			session.NavigateBookmark (b, Entities, Hosts);
			if (GetPersistenceMode () != SessionPersistenceMode.AdHoc)
				return;
			Seldevel.Settings.Server.AdHocSettings adHocSettings = application.SettingStorage.GetServerSettings ().AdHocSettings;
			if (!adHocSettings.PersistAdHocsOverTime)
				return;
			if (DateTime.UtcNow - FirstStartedAt > TimeSpan.FromMinutes (adHocSettings.PersistTimeThresholdMinutes)) {
				SetPersistenceMode (SessionPersistenceMode.PersistLocally);
			}
		}

		/// <summary>
		/// A MinValue end time is rejected. Without bucket info, or with points finer than half a
		/// bucket, raw samples are summarised by PackageAttribute. Otherwise the host's aggregated
		/// buckets in the range are converted.
		/// </summary>
		public IDataPointBuckets GetDataPointBuckets (int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
		{
			if (endTime == DateTime.MinValue)
				throw new Exception (String.Format (ContextTree.ReplaceRegistry(57856), endTime));
			if (!bucketInfo.get_ReplaceRegistry () || ticksPerPoint * bucketSizeFactor < bucketInfo.BucketSize.Ticks) {
				return PackageAttribute.ReplaceRegistry (this, Entities, hostID, startTime, endTime, ticksPerPoint, includeJitter);
			}
			ViewToken hostByHostID = Hosts.GetHostByHostID (hostID);
			List<ComponentInvoker> buckets = AggregateStore.JoinNode (hostByHostID.DbId, startTime, endTime);
			List<IDataPointBucket> list = new List<IDataPointBucket> (buckets.Count);
			foreach (var current in ActivitySite.ReplaceRegistry<ComponentInvoker> (buckets)) {
				// UnitNumber counts points back from endTime: with endTime 12:10, a bucket at
				// 12:04 and one-minute points, (6 min / 1 min) gives unit 6.
				float num = (float)(endTime - current.get_Timestamp ()).Ticks / (float)ticksPerPoint;
				PackageSettings value = new PackageSettings {
					UnitNumber = (int)num,
					Period = bucketInfo.BucketSize.Ticks,
					IsStartTrace = current.get_HasStartStop (),
					HasNotParticipating = current.get_HasNonParticipating (),
					AverageLatency = current.get_LatencyAverage (),
					FirstLatency = current.get_LatencyAverage (),
					LatencyCount = (short)current.get_SentCount (),
					LostPacketCount = (short)current.get_LostCount (),
					Jitter = current.get_Jitter ()
				};
				list.Add (value);
			}
			return new TreeNodeSite (list);
		}

		public SessionPersistenceMode GetPersistenceMode () {
			return session.get_PersistenceMode ();
		}

		/// <summary>
		/// Does nothing, and raises no event, when the mode is unchanged; the session is updated
		/// before subscribers hear of the change.
		/// </summary>
		public void SetPersistenceMode (SessionPersistenceMode newMode) {
			SessionPersistenceMode persistenceMode = session.get_PersistenceMode ();
			if (persistenceMode == newMode) {
				return;
			}
			session.ReduceAction (newMode);
			if (PersistenceModeChanged != null)
				PersistenceModeChanged (new SessionPersistenceModeChangedEventArgs {
					OldMode = persistenceMode,
					NewMode = newMode
				});
		}

		/// <summary>
		/// When the application's effective mode passes ProcessEventArgs.ReplaceRegistry, DNS is
		/// forced to Auto whatever the session says.
		/// </summary>
		public DynamicDnsMode GetDynamicDnsMode ()
		{
			if (ProcessEventArgs.ReplaceRegistry (this.application.EffectiveMode))
				return DynamicDnsMode.Auto;
			return session.get_DynamicDnsMode ();
		}

		/// <summary>
		/// After raising the event, switching to Auto while running with a hostname target starts a
		/// background resolve, and Disabled stops a pending timer. Other modes leave the timer, but
		/// OnDnsTimer rechecks the mode before resolving.
		/// </summary>
		public void SetDynamicDnsMode (DynamicDnsMode newMode) {
			DynamicDnsMode dynamicDnsMode = session.get_DynamicDnsMode ();
			if (dynamicDnsMode == newMode) {
				return;
			}
			session.RebuildAction (newMode);
			if (DynamicDnsModeChanged != null)
				DynamicDnsModeChanged (new SessionDynamicDnsModeChangedEventArgs {
					OldMode = dynamicDnsMode,
					NewMode = newMode
				});

			if (Status == CollectorStatus.Running && newMode == DynamicDnsMode.Auto && CanDoDynamicDns)
				Task.Run (new Action (this.ResolveDnsAfterModeChange));
			if (newMode == DynamicDnsMode.Disabled && this.dnsTimer != null) {
				dnsTimer.Dispose ();
				this.dnsTimer = null;
			}
		}

		/// <summary>
		/// Drops requests that end before the new start and records the new one. For example, with
		/// requests at 10:00 and 10:30, a new start of 10:15 removes 10:00, keeps 10:30 and adds
		/// 10:15. Loading runs outside the lock. Without a session nothing is recorded.
		/// </summary>
		public void EnsureSampleRangeLoaded (DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad)
		{
			if (session == null)
				return;
			lock(LoadRequests)
			{
				int removed = LoadRequests.RemoveAll (p => p.LoadedTo < startTime);
				this.LoadRequests.Add (new SampleLoadRequest {
					DateRequested = DateTime.UtcNow,
					LoadedTo = startTime
				});
			}
			session.IncreaseQueue (Entities, Hosts, startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
		}

		public sealed class SampleLoadRequest {
			public DateTime LoadedTo { get; set; }
			public DateTime DateRequested { get; set; }
		}

		/// <summary>
		/// Averages the target host's latency over samples in the range, widened by one sample at
		/// each end. For each sample the target's hop index is looked up only in complete routes,
		/// and latencies excluded by BuildDomain are skipped. Returns 0 when nothing is summed,
		/// including when there are no samples.
		/// </summary>
		public float GetTargetHostAverageLatency (DateTime startTime, DateTime endTime)
		{
			EnsureSampleRangeLoaded (startTime, endTime, 2, -1);
			int num = Entities.SampleSets.ToggleEmulator (startTime);
			int num2 = Entities.SampleSets.ToggleEmulator (endTime);
			// A negative index is the bitwise complement of the insertion point. With 10 samples,
			// a lookup of −4 becomes 3, and then 2 after the widening step.
			if (num < 0)
				num = ~num;
			if (num > 0)
				num--;
			if (num2 < 0)
				num2 = ~num2;
			// The end index moves one sample later unless it is already last, and an insertion
			// point past the end (10 of 10) is pulled back to 9. With no samples the index becomes
			// −1 and the loop does not run.
			if (num2 < Entities.SampleSets.get_Count () - 1)
				num2++;
			else if (num2 == Entities.SampleSets.get_Count ())
				num2--;
			float num3 = 0f;
			float num4 = 0f;
			for (int i = num2; i >= num; i--) {
				SolutionSite traceCycle = ((XmlFileDictionary<DateTime, SolutionSite>)Entities.SampleSets).get_ToggleEmulator () [i];
				Dictionary<int, ushort> dictionary = new Dictionary<int, ushort> ();
				ushort num5 = 0;
				if (!dictionary.TryGetValue (traceCycle.get_ReplaceRegistry ().RouteId, out num5)) {
					if (traceCycle.get_ReplaceRegistry ().ReplaceRegistry (Hosts.TargetHost.HostID, out num5) && traceCycle.get_ReplaceRegistry ().IsComplete)
						dictionary.Add (traceCycle.get_ReplaceRegistry ().RouteId, num5);
				}
				if (num5 != 0) {
					float num6;
					if (traceCycle.HostLatencies.TryGetValue (num5, out num6) && !ToolboxQueue.BuildDomain (num6)) {
						num3 += num6;
						num4 += 1f;
					}
				}
			}
			if (num3 == 0f) {
				return 0f;
			}
			return num3 / num4;
		}

		/// <summary>
		/// Start requires this to be true: the collector must be paused and have a target host.
		/// </summary>
		public bool CanStart ()
		{
			return Status == CollectorStatus.Paused && TargetHost != null;
		}

		/// <summary>
		/// Allowed only while paused; otherwise it throws. The alias comes from parsing
		/// originalTarget with TreeNode.ReplaceRegistry.
		/// </summary>
		public void SetTarget (String originalTarget, IPAddress ipAddress, String hostName) {
			if (Status != CollectorStatus.Paused)
				throw new Exception (ContextTree.ReplaceRegistry(57931));
			ViewToken host = new ViewToken (hostName, ipAddress, TreeNode.ReplaceRegistry (originalTarget).Alias);
			this.SetTargetHost (host);
			Status = CollectorStatus.Paused;
		}

		public void SetTargetHost (ViewToken a) {
			Hosts.SetTargetHost (a);
		}

		/// <summary>
		/// Allowed only while paused. It swaps in the session, reads its first and last sample
		/// times, and loads the final 10 seconds plus 2 extra samples. Setting FirstStartedAt here
		/// means a later Start does not count as a first start.
		/// </summary>
		public void OpenSession (PcitureProvider a) {
			if (Status != CollectorStatus.Paused) {
				throw new Exception (ContextTree.ReplaceRegistry(57931));
			}
			SetSession (a);
			DateTime time;
			DateTime lastTime;
			Session.HideBookmark (Entities, Hosts, out time, out lastTime);
			Session.IncreaseQueue (Entities, Hosts, lastTime - TimeSpan.FromSeconds (10.0), lastTime, 2, -1);
			List<TextFileSerializer> popularRoutes = Session.ReplaceSolution (Entities, Hosts, 100);
			RouteBuilder.PopularRoutes = popularRoutes;
			FirstStartedAt = time;
			StoppedAt = lastTime;
			Status = CollectorStatus.Paused;
		}

		/// <summary>
		/// Checks settings, then CanStart, then the import flag, throwing at the first failure.
		/// Status becomes Running before the engine receives the route builder's request, which is
		/// built with true here and with false in RefreshEngine.
		/// </summary>
		public CollectorStatus Start () {
			DateTime time = default(DateTime);
			if (this.settings == null)
				throw new Exception (ContextTree.ReplaceRegistry(57990));
			if (!CanStart ()) {
				throw new Exception (ContextTree.ReplaceRegistry(58128));
			}
			if (RequiresImportToStart)
				throw new RequiresImportToStartException ();
			bool firstStart = false;
			// A default FirstStartedAt means the collector has never run or opened a session, so
			// the start time is recorded and subscribers are told this is a first start.
			if (FirstStartedAt == time) {
				FirstStartedAt = DateTime.UtcNow;
				firstStart = true;
			}
			Status = CollectorStatus.Running;
			this.engine.ReplaceRegistry (RouteBuilder.ReplaceRegistry (true));
			if (GetDynamicDnsMode () == DynamicDnsMode.Auto && CanDoDynamicDns)
				Task.Run (new Action (this.ResolveDnsAfterStart));
			RaiseStatusChanged (CollectorAction.Started, firstStart);
			return Status;
		}

		/// <summary>
		/// True only when the original target parses to a non-empty hostname; IP-only targets never
		/// re-resolve.
		/// </summary>
		private bool CanDoDynamicDns {
			get { return !String.IsNullOrEmpty (TreeNode.ReplaceRegistry (OriginalTarget).Hostname); }
		}

		/// <summary>
		/// Resolver errors are swallowed and leave the address list empty. The list is filtered by
		/// the target's IP directive. The address changes only when no resolved address matches the
		/// current one, and then the first match is used. Every call with a hostname arms a fresh
		/// five-minute one-shot timer (period −1), so OnDnsTimer repeats the cycle.
		/// </summary>
		private void ResolveTargetHost (bool resolve) {
			TreeNode treeNode = TreeNode.ReplaceRegistry (this.OriginalTarget);
			if (String.IsNullOrEmpty (treeNode.Hostname))
				return;
			if (resolve) {
				IPAddress ipAddress = null;
				IEnumerable<IPAddress> enumerable = new IPAddress[0];
				try {
					enumerable = this.dnsResolver.ReplaceRegistry (treeNode.Hostname);
				} catch (Exception) {
				}
				if (treeNode.IPDirective == DeploymentResolver.idHeader) {
					enumerable = enumerable.Where (new Func<IPAddress, bool> (Collector.IsIPv4));
				} else if (treeNode.IPDirective == DeploymentResolver.optionsInitialized) {
					enumerable = enumerable.Where (new Func<IPAddress, bool> (Collector.IsIPv6));
				}
				if (enumerable.Any<IPAddress> () && !enumerable.Any(this.IsCurrentTargetAddress)) {
					ipAddress = enumerable.First<IPAddress> ();
				}
				if (ipAddress != null)
					ChangeTargetAddress (ipAddress, treeNode);
			}
			TimeSpan timeSpan = TimeSpan.FromMinutes (5.0);
			if (dnsTimer != null)
				dnsTimer.Dispose ();
			this.dnsTimer = new Timer (new TimerCallback (this.OnDnsTimer), null, (long)timeSpan.TotalMilliseconds, -1L);
			// Ties timer disposal to the shared token, so Close or Dispose stops a pending timer.
			CancellationTokenRegistration item = cancellation.Token.Register (new Action (this.DisposeDnsTimer));
		}

		/// <summary>
		/// Changes the target host's address in place, saves it through the session, and records
		/// old and new addresses as a comment. An unsaved session throws
		/// SessionHasNotBeenPersistedException from UpdateComment; that exception is ignored, so
		/// the address still changes without a comment.
		/// </summary>
		private void ChangeTargetAddress (IPAddress a, TreeNode b) {
			IPAddress ipAddress = TargetHost.IPAddress;
			TargetHost.IPAddress = a;
			session.UpdateToolbar (TargetHost);
			try {
				IComment comment = UpdateComment (new EditorHelper (DateTime.UtcNow, String.Format (ContextTree.ReplaceRegistry(58344), b.Hostname, ipAddress, a)), CommentAction.Create);
			} catch (SessionHasNotBeenPersistedException) {

			}
			if (TargetHostChanged != null)
				TargetHostChanged (new TargetHostChangedArgs {
					CollectorID = CollectorId,
					HostID = TargetHost.HostID,
					IPAddress = TargetHost.IPAddress
				});
		}

		private void AddTargetHostForAddress (IPAddress a) {
			ViewToken hostDB = Hosts.GetOrAddHost (TargetHost.HostName, a, TargetHost.AliasName, DatabaseFactory.addressHandle);
			if (!String.IsNullOrEmpty (TargetHost.AliasName))
				hostDB.ReplaceRegistry (TargetHost.AliasName);
			hostDB.HostName = TargetHost.HostName;
			Hosts.AddNewTargetHost (hostDB);
			this.session.TestReference (Hosts);
		}

		/// <summary>
		/// Cancels the token and detaches from the engine, marks the collector Closed, closes the
		/// session, notifies, and then disposes. Dispose sees Closed, so it does not call Close
		/// again.
		/// </summary>
		public CollectorStatus Close () {
			this.engine.JoinNode (CollectorId);
			this.cancellation.Cancel ();
			this.engine.ExitOptions (CollectorId);
			StoppedAt = DateTime.UtcNow;
			Status = CollectorStatus.Closed;
			if (Session != null)
				Session.BuildDomain ();
			RaiseStatusChanged (CollectorAction.Closed, false);
			Dispose ();
			return Status;
		}

		/// <summary>
		/// Throws unless running; the engine's JoinNode call for this collector runs before that
		/// check.
		/// </summary>
		public CollectorStatus Pause () {
			this.engine.JoinNode (CollectorId);
			if (Status != CollectorStatus.Running) {
				throw new Exception (String.Format (ContextTree.ReplaceRegistry(58761), Status));
			}
			StoppedAt = DateTime.UtcNow;
			Status = CollectorStatus.Paused;
			RaiseStatusChanged (CollectorAction.Paused, false);
			return Status;
		}

		/// <summary>
		/// A focus start equal to DateTime.MinValue.Ticks (zero) means no focus window, so the
		/// whole session is exported.
		/// </summary>
		public String GetCsvString (bool wideFormat, String dateFormat, long focusDateStart, long focusDateEnd)
		{
			MemoryStream memoryStream = new MemoryStream ();
			OutlineSite focus = null;
			if (focusDateStart != DateTime.MinValue.Ticks) {
				focus = new OutlineSite {
					Start = focusDateStart,
					End = focusDateEnd
				};
			}
            WriteCsv (memoryStream, wideFormat, dateFormat, focus);
			return Encoding.UTF8.GetString (memoryStream.ToArray ());
		}

		/// <summary>
		/// Under the Entities lock, exports complete samples with hops taken from the last sample's
		/// route. Wide format lists the hops, then one line per hop with all its latencies joined.
		/// Narrow format writes one row per sample with one latency per hop. A hop missing from a
		/// sample's route is written as the sentinel idHeader. Nothing is written when there are no
		/// complete samples.
		/// </summary>
		public void WriteCsv (Stream a, bool b = false, String c = "u", OutlineSite d = null) {
			lock (Entities) {
				IEnumerable<SolutionSite> ee = GetCompleteSamples (d, 500000);
				if (ee.Any<SolutionSite> ()) {
					VectorInvoker vectorInvoker = new VectorInvoker ();
					TextFileSerializer traceRoute = ee.Last<SolutionSite> ().get_ReplaceRegistry ();
					// Only two format values produce a time column; for any other value func stays
					// null and no time is written.
					Func<DateTime, String> func = null;
					if (c == ContextTree.ReplaceRegistry(58864)) {
						func = (DateTime x) => {
							return x.ToString (ContextTree.ReplaceRegistry(58977));
						};
					} else if (c == ContextTree.ReplaceRegistry(58871)) {
						func = (DateTime x) => {
							DateTime dateTime = x.ToLocalTime ();
							return dateTime.ToString (ContextTree.ReplaceRegistry(4082));
						};
					}
					if (b) {
						if (!String.IsNullOrEmpty (c)) {
							vectorInvoker.ReplaceRegistry (ContextTree.ReplaceRegistry(58882));
						}
						foreach (var current in traceRoute.Hosts) {
							vectorInvoker.ReplaceRegistry ((string)null);
							vectorInvoker.JoinNode (current.Key.ToString ());
							vectorInvoker.JoinNode (current.Value.PreferredName);
							vectorInvoker.JoinNode (DeviceConverter.eyf (current.Value.IPAddress));
						}
						vectorInvoker.ReplaceRegistry (ContextTree.ReplaceRegistry(2846));
						Dictionary<ushort, StringBuilder> dictionary = new Dictionary<ushort, StringBuilder> ();
						foreach (SolutionSite current2 in ee) {
							if (func != null)
								vectorInvoker.JoinNode (func (current2.TraceDatime));
							foreach (var current3 in traceRoute.Hosts) {
								StringBuilder stringBuilder;
								if (!dictionary.TryGetValue (current3.Key, out stringBuilder)) {
									stringBuilder = new StringBuilder ();
									dictionary [current3.Key] = stringBuilder;
								} else {
									// The separator is added before every value except a hop's
									// first, so each hop line carries one value per sample.
									stringBuilder.Append (ContextTree.ReplaceRegistry(1091));
								}
								ushort num = 0;
								float num2;
								if (current2.get_ReplaceRegistry ().ReplaceRegistry (current3.Value.HostID, out num))
									num2 = current2.HostLatencies [num];
								else
									num2 = ToolboxQueue.idHeader;
								String value = ToolboxQueue.ReplaceRegistry (num2, 2, string.Empty, System.Globalization.CultureInfo.InvariantCulture);
								stringBuilder.Append (value);
							}
						}
						foreach (var current4 in traceRoute.Hosts) {
							vectorInvoker.ReplaceRegistry (current4.Key.ToString ());
							vectorInvoker.JoinNode (dictionary [current4.Key].ToString ());
						}
					} else {
						vectorInvoker.ReplaceRegistry (ContextTree.ReplaceRegistry(58907));
						foreach (var current5 in traceRoute.Hosts) {
							vectorInvoker.ReplaceRegistry ((string)null);
							vectorInvoker.JoinNode (current5.Key.ToString ());
							vectorInvoker.JoinNode (current5.Value.PreferredName);
							vectorInvoker.JoinNode (DeviceConverter.eyf (current5.Value.IPAddress));
						}
						vectorInvoker.ReplaceRegistry (ContextTree.ReplaceRegistry(58940));
						foreach (SolutionSite current6 in ee) {
							vectorInvoker.ReplaceRegistry ((string)null);
							if (func != null)
								vectorInvoker.JoinNode (func (current6.TraceDatime));
							foreach (var current7 in traceRoute.Hosts) {
								ushort num3 = 0;
								float num4;
								if (current6.get_ReplaceRegistry ().ReplaceRegistry (current7.Value.HostID, out num3))
									num4 = current6.HostLatencies [num3];
								else
									num4 = ToolboxQueue.idHeader;
								string value2 = ToolboxQueue.ReplaceRegistry (num4, 2, string.Empty, System.Globalization.CultureInfo.InvariantCulture);
								vectorInvoker.JoinNode (value2);
							}
						}
					}
					vectorInvoker.ReplaceRegistry (a);
				}
			}
		}

		/// <summary>
		/// Loads the window first. With a range, it keeps samples with start ≤ time &lt; end;
		/// SkipWhile and TakeWhile rely on samples being in time order. The query is deferred, so
		/// it reads Entities when enumerated.
		/// </summary>
		public IEnumerable<SolutionSite> GetCompleteSamples (OutlineSite a, int b)
		{
			IEnumerable<SolutionSite> enumerable;
			if (a == null) {
				EnsureSampleRangeLoaded (FirstStartedAt, DateTime.UtcNow, 2, b);
				enumerable = ((XmlFileDictionary<DateTime, SolutionSite>)Entities.SampleSets).get_ToggleEmulator ();
			} else {
				DateTime start = new DateTime (a.Start);
				DateTime end = new DateTime (a.End);
				EnsureSampleRangeLoaded (start, end, 2, b);
				enumerable = ((XmlFileDictionary<DateTime, SolutionSite>)Entities.SampleSets).get_ToggleEmulator ().SkipWhile<SolutionSite> (s => s.TraceDatime < start).TakeWhile (s => s.TraceDatime < end);
			}
			return enumerable.Where (new Func<SolutionSite, bool> (Collector.IsCompleteInRange));
		}

		public IEnumerable<SolutionSite> GetCompleteSamples (int a)
		{
			EnsureSampleRangeLoaded (FirstStartedAt, DateTime.UtcNow, 2, a);
			IEnumerable<SolutionSite> toggleEmulator = ((XmlFileDictionary<DateTime, SolutionSite>)Entities.SampleSets).get_ToggleEmulator ();
			return toggleEmulator.Where (new Func<SolutionSite, bool> (Collector.IsCompleteSample));
		}

		/// <summary>
		/// NewStatus is read when the event is raised, so callers must set Status first.
		/// </summary>
		private void RaiseStatusChanged (CollectorAction a, bool b)
		{
			if (StatusChanged == null)
				return;
			CollectorStatusEventArgs e = new CollectorStatusEventArgs {
				Action = a,
				CollectorID = CollectorId,
				NewStatus = Status,
				FirstTimeStarted = b
			};
			StatusChanged (e);
		}

		/// <summary>
		/// Returns a copy made under the lock, so callers can enumerate it while comments change.
		/// </summary>
		public List<IComment> GetComments ()
		{
			lock (Entities.Comments) {
				return Entities.Comments.ToList<IComment> ();
			}
		}

		/// <summary>
		/// Refused while an import is pending. Create saves a wrapper through the session and
		/// copies its ID back to the caller's comment. Update saves, then replaces all entries with
		/// that ID; the passed comment must be an EditorHelper or the cast throws. Delete removes
		/// locally and then from the session. The event fires for every action.
		/// </summary>
		public IComment UpdateComment (IComment comment, CommentAction action = CommentAction.Create) {
			if (RequiresImportToStart)
				throw new RequiresImportToStartException ();
			if (action == CommentAction.Create || action == CommentAction.Update) {
				EditorHelper commentDB = new EditorHelper (comment);
				Session.ConnectToolbox (commentDB);
				if (action == CommentAction.Create) {
					comment.ID = commentDB.ID;
					lock (Entities.Comments) {
						Entities.Comments.Add (commentDB);
					}
				} else {
					lock (Entities.Comments) {
						int num = Entities.Comments.RemoveAll (c => c.ID == comment.ID);
						Entities.Comments.Add ((EditorHelper)comment);
					}
				}
			} else if (action == CommentAction.Delete) {
				lock (Entities.Comments) {
					int num2 = Entities.Comments.RemoveAll (c => c.ID == comment.ID);
				}
				Session.ReduceProject (comment.ID);
			}
			if (CommentsChanged != null) {
				CommentChangedArgs e = new CommentChangedArgs ();
				e.Action = action;
				e.Comment = comment;
				CommentsChanged (e);
			}
			return comment;
		}

		public Seldevel.Model.IHost GetTargetHost () {
			return TargetHost;
		}

		public int FindHostByIP (IPAddress ip)
		{
			ViewToken hostByIP = Hosts.FindHostByIP (ip);
			// Returns −1 when no host has that address.
			return hostByIP?.HostID ?? -1;
		}

		public Seldevel.Model.IHost GetHost (int hostID) {
			return Hosts.GetHostByHostID (hostID);
		}

		public Seldevel.Model.IHost[] GetHosts (int[] hostIDs) {
			int num = hostIDs.Length;
			Seldevel.Model.IHost[] array = new IHost[num];
			for (int i = 0; i < hostIDs.Length; i++) {
				array [i] = GetHost (hostIDs [i]);
			}
			return array;
		}

		/// <summary>
		/// Takes the route at the end time from the session. Failing that, it uses the route of the
		/// sample at or just after the end time, clamped to the last sample: with 5 samples and a
		/// later end time, the insertion point 5 becomes 4. With no samples it returns null.
		/// </summary>
		public Seldevel.Model.IRouteHostStats GetTraceStats (DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
		{
			TextFileSerializer traceRouteAtTime = Session.CleanProcess (Entities, Hosts, endDatime);
			if (traceRouteAtTime == null) {
				lock (Entities) {
					int num = Entities.SampleSets.ToggleEmulator (endDatime);
					if (num < 0) {
						num = ~num;
					}
					if (num == Entities.SampleSets.get_Count ()) {
						num = Entities.SampleSets.get_Count () - 1;
					}

					if (num >= Entities.SampleSets.get_Count () || num < 0) {
						return null;
					}

					traceRouteAtTime = ((XmlFileDictionary<DateTime, SolutionSite>)Entities.SampleSets).get_ToggleEmulator () [num].get_ReplaceRegistry ();
				}
			}
			int[] hostIDs = traceRouteAtTime.Hosts.GetHostIDs ();
			IRouteHostStats routeHostStatsResult = GetTraceStatsByHostIDs (hostIDs, startDatime, endDatime, StatDefIDs);
			routeHostStatsResult.RouteHosts = hostIDs;
			return routeHostStatsResult;
		}

		/// <summary>
		/// Builds statistics per host. With bucket info and a range longer than one bucket,
		/// aggregates cover the middle, and raw samples summarised by BuildBucket cover the head
		/// before the first bucket and the tail after the last. Otherwise the whole range is raw.
		/// The results are written into the stat definitions chosen by StatDefIDs.
		/// </summary>
		public Seldevel.Model.IRouteHostStats GetTraceStatsByHostIDs (int[] hostIDs, DateTime startTime, DateTime endTime, int[] StatDefIDs)
		{
			OptionsLoader stats = new OptionsLoader ();
			// The start time is clamped to the first start; if either end is still MinValue, empty
			// stats are returned.
			if (startTime < FirstStartedAt) {
				startTime = FirstStartedAt;
			}
			if (startTime == DateTime.MinValue || endTime == DateTime.MinValue) {
				return stats;
			}
			stats.Stats = new IRouteHostStat[hostIDs.Length];
			ControlEventArgs exElement = application.get_OrderXmlFile ().ReplaceRegistry (StatDefIDs);
			string name = null;
			if (exElement.ConfigName != null) {
				Seldevel.Settings.ServerConfiguration serverConfiguration = application.fad (ConfigurationID);
				name = serverConfiguration.Name;
			}
			DatabaseEventArgs entities = new DatabaseEventArgs ();
			bool flag2;
			if (bucketInfo.get_ReplaceRegistry ()) {
				DateTime b = endTime - bucketInfo.BucketSize;
				flag2 = b > startTime;
			} else {
				flag2 = false;
			}
			for (int i = 0; i < hostIDs.Length; i++) {
				ViewToken cid = Hosts.GetHostByHostID (hostIDs [i]);
				List<ComponentInvoker> raidArray;
				if (flag2) {
					raidArray = AggregateStore.JoinNode (cid.DbId, startTime, endTime - bucketInfo.BucketSize);
				} else {
					raidArray = new List<ComponentInvoker> ();
				}
				List<ComponentInvoker> list = raidArray;
				DateTime push;
				DateTime option;
				SymbolInvoker symbolInvoker = null;
				if (flag2 && list.Any<ComponentInvoker> ()) {
					push = list.First<ComponentInvoker> ().get_Timestamp ();
					DateTime value = list.Last<ComponentInvoker> ().get_Timestamp ();
					// The tail starts where the last aggregated bucket ends: its timestamp plus
					// one bucket size.
					option = value + bucketInfo.BucketSize;
					ArraySegment<SolutionSite> ex = Session.PrintEmulator (entities, Hosts, startTime, push);
					if (ex.Any<SolutionSite> ()) {
						symbolInvoker = BuildBucket (ex, cid, startTime);
					}
				} else {
					push = endTime;
					option = startTime;
				}
				List<SolutionSite> list2 = Session.PrintEmulator (entities, Hosts, option, endTime).ToList ();
				ushort num = 0;
				SolutionSite exIcon = list2.LastOrDefault<SolutionSite> ();
				if (exIcon != null) {
					var currQueue = exIcon.get_ReplaceRegistry ();
					currQueue.ReplaceRegistry (cid.HostID, out num);
				}
				// Adds in-memory samples newer than the last raw sample, up to and including
				// endTime. An exact index hit is stepped past, and a miss uses its insertion
				// point.
				lock (Entities) {
					int num2 = 0;
					// One tick before the tail start, so a sample exactly at option is kept when
					// no raw samples were returned.
					DateTime lastTime = option.AddTicks (-1L);
					if (list2.Any<SolutionSite> ()) {
						SolutionSite rapidFile = list2.Last<SolutionSite> ();
						lastTime = rapidFile.TraceDatime;
						num2 = Entities.SampleSets.ToggleEmulator (lastTime);
						if (num2 >= 0) {
							num2++;
						} else {
							num2 = ~num2;
						}
					}
					while (num2 < Entities.SampleSets.get_Count ()) {
						SolutionSite sample = ((XmlFileDictionary<DateTime, SolutionSite>)Entities.SampleSets).get_ToggleEmulator () [num2];
						DateTime sampleTime = sample.TraceDatime;
						if (sampleTime > lastTime) {
							if (sampleTime <= endTime) {
								list2.Add (sample);
							}
						}
						if (sampleTime > endTime) {
							break;
						}
						num2++;
					}
				}
				List<ComponentInvoker> received = list;
				SymbolInvoker noticeHandler = null;
				if (list2.Any<SolutionSite> ()) {
					noticeHandler = BuildBucket (list2, cid, option);
					received.Add (noticeHandler);
				}
				if (symbolInvoker != null) {
					received.Insert (0, symbolInvoker);
				}
				int hostID = cid.HostID;
				OutlineSettings optionsFor = new OutlineSettings (hostID, ConnectionConverter.addressHandle, exElement);
				optionsFor.RangeStart = startTime;
				optionsFor.RangeEnd = endTime;
				double num4 = 0.0;
				double num5 = 0.0;
				double num6 = 0.0;
				float num7 = -1f;
				float num8 = -1f;
				int span = 0;
				int num10 = 0;
				// Totals across buckets, weighting average and jitter by received count. For
				// example, 4 received at 10 and 1 at 20 give (40+20)/5 = 12.
				foreach (ComponentInvoker objReq in received) {
					SymbolInvoker typeValue = (SymbolInvoker)objReq;
					span += typeValue.LostCount;
					num10 += typeValue.SentCount;
					num4 += typeValue.LatencyAverage * typeValue.ReceivedCount;
					num5 += typeValue.ReceivedCount;
					num6 += typeValue.Jitter * typeValue.ReceivedCount;
					if (typeValue.LatencyMinimum > -1f && (num7 == -1f || num7 > typeValue.LatencyMinimum)) {
						num7 = typeValue.LatencyMinimum;
					}
					if (typeValue.LatencyMaximum > -1f && (num8 == -1f || num8 < typeValue.LatencyMaximum)) {
						num8 = typeValue.LatencyMaximum;
					}
				}
				float num11 = 0f;
				bool doubleValue = false;
				// The last latency is the newest raw sample that has a value or a lost marker;
				// without raw samples it is the first bucket with a non-negative average;
				// otherwise it is the sentinel.
				if (list2.Any<SolutionSite> ()) {
					for (int j = list2.Count - 1; j >= 0; j--) {
						SolutionSite socketIoBase = list2 [j];
						if (socketIoBase.ReplaceRegistry (cid, out num11) && (num11 >= 0f || ToolboxQueue.JoinNode (num11))) {
							doubleValue = true;
							break;
						}
					}
				} else {
					using (IEnumerator<ComponentInvoker> enumerator5 = ActivitySite.ReplaceRegistry<ComponentInvoker> (received).GetEnumerator ()) {
						while (enumerator5.MoveNext ()) {
							ComponentInvoker historyItem = enumerator5.Current;
							float num12 = historyItem.get_LatencyAverage ();
							if (num12 >= 0f) {
								float num13 = historyItem.get_LatencyAverage ();
								num11 = num13;
								doubleValue = true;
								break;
							}
						}
					}
				}
				if (!doubleValue) {
					num11 = ToolboxQueue.idHeader;
				}
				exElement.LastLatency.set_ExitOptions (optionsFor, 0f, num11);
				// With nothing received, average, jitter, minimum and maximum are all NaN; an
				// unset minimum or maximum (−1) also becomes NaN.
				if (num5 > 0.0) {
					exElement.Average.set_ExitOptions (optionsFor, 0f, (float)(num4 / num5));
					exElement.Minimum.set_ExitOptions (optionsFor, 0f, (float)((num7 == -1f) ? float.NaN : num7));
					exElement.Maximum.set_ExitOptions (optionsFor, 0f, (float)((num8 == -1f) ? float.NaN : num8));
					exElement.Jitter.set_ExitOptions (optionsFor, 0f, (float)(num6 / num5));
				} else {
					exElement.Jitter.set_ExitOptions (optionsFor, 0f, float.NaN);
					exElement.Average.set_ExitOptions (optionsFor, 0f, float.NaN);
					exElement.Minimum.set_ExitOptions (optionsFor, 0f, float.NaN);
					exElement.Maximum.set_ExitOptions (optionsFor, 0f, float.NaN);
				}
				exElement.LostPacketCount.set_ExitOptions (optionsFor, 0, span);
				exElement.TotalPacketCount.set_ExitOptions (optionsFor, 0, num10);
				// The hop number is this host's index in the newest raw sample's route, or 0 when
				// it is not found there.
				exElement.HostHopNumber.set_ExitOptions (optionsFor, 0, num);
				if (name != null) {
					exElement.ConfigName.set_ExitOptions (optionsFor, null, name);
				}
				if (exElement.CollectorStatus != null) {
					exElement.CollectorStatus.set_ExitOptions (optionsFor, default(CollectorStatus), Status);
				}
				stats.Stats [i] = optionsFor;
			}
			return stats;
		}

		public bool HasBeenPersisted () {
			return Session?.get_ExitOptions () ?? false;
		}

		/// <summary>
		/// Settings are always copied from the configuration. An empty ping type defaults to the
		/// first entry of ConfigType.blj. The engine refresh and the event happen only when the
		/// configuration ID actually changes.
		/// </summary>
		public void SetConfiguration (string configID)
		{
			Seldevel.Settings.ServerConfiguration serverConfiguration = application.fad (configID);
			bool changed = ConfigurationID != serverConfiguration.ID;
			ConfigurationID = serverConfiguration.ID;
			settings.CopyFrom (serverConfiguration.Engine);
			settings.ConfigurationID = serverConfiguration.ID;
			if (String.IsNullOrEmpty (settings.PingTypeID)) {
				settings.PingTypeID = ConfigType.blj[0].ID;
			}
			if (changed) {
				this.RefreshEngine ();
				if (ConfigurationChanged != null)
					ConfigurationChanged (new ConfigurationChangedArgs {
						CollectorID = CollectorId,
						ConfigurationID = ConfigurationID,
						ConfigurationName = GetConfigurationName ()
					});
			}
		}

		/// <summary>
		/// A zero interval, or one equal to the current interval, is ignored without an event.
		/// </summary>
		public void SetTraceInterval (TimeSpan interval) {
			if (interval != TimeSpan.Zero && RouteBuilder.TraceInterval != interval) {
				RouteBuilder.TraceInterval = interval;
				this.RefreshEngine ();
				if (TraceIntervalChanged != null)
					TraceIntervalChanged (new TraceIntervalChangedArgs {
						Interval = interval,
						CollectorID = CollectorId
					});
			}
		}

		/// <summary>
		/// Only a running collector pushes the new request to the engine; a paused one picks it up
		/// on Start.
		/// </summary>
		private void RefreshEngine () {
			if (IsRunning) {
				this.engine.ReplaceRegistry (RouteBuilder.ReplaceRegistry (false));
			}
		}

		/// <summary>
		/// The end is the later of StoppedAt and the newest loaded sample. If that is MinValue or
		/// MaxValue, it becomes now for a collector that has never started, and the start time
		/// otherwise.
		/// </summary>
		public Seldevel.Common.IDateTimeRange GetDataTemporals ()
		{
			lock (Entities) {
				Seldevel.Common.DateTimeRange range = new Seldevel.Common.DateTimeRange {
					Start = FirstStartedAt
				};
				range.End = (StoppedAt > Entities.NewestSampleLoadedTo ? StoppedAt : Entities.NewestSampleLoadedTo);
				if (range.End == DateTime.MinValue || range.End == DateTime.MaxValue) {
					if (FirstStartedAt == default(DateTime)) {
						range.End = DateTime.UtcNow;
					} else {
						range.End = FirstStartedAt;
					}
				}
				return range;
			}
		}

		/// <summary>
		/// Returns the first comment in list order within maxDiffMinutes on either side, which is
		/// not necessarily the closest one.
		/// </summary>
		public IComment GetComment (DateTime date, double maxDiffMinutes)
		{
			IComment result = null;
			if (Entities.Comments != null) {
				lock (Entities.Comments) {
					foreach (EditorHelper current in Entities.Comments) {
						if (Math.Abs ((date - current.Date).TotalMinutes) <= maxDiffMinutes) {
							result = current;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Cancels the token first, so the DNS timer stops before the collector is closed and the
		/// per-host scopes are disposed.
		/// </summary>
		public override void Dispose () {
			this.cancellation.Cancel ();
			if (Status != CollectorStatus.Paused && Status != CollectorStatus.Closed) {
				Close ();
			}
			foreach (KeyValuePair<int, ResourceScope> current in this.hostEvents) {
				current.Value.Dispose ();
			}
			this.hostEvents.Clear ();
			Entities.ReplaceRegistry ();
			base.Dispose ();
		}

		/// <summary>
		/// Passes an empty string to the host's ReplaceRegistry, the same call RenameHost uses with
		/// a new name, and then calls eyl.
		/// </summary>
		public void ReResolveDnsName (int hostID)
		{
			ViewToken hostDB = (ViewToken)GetHost (hostID);
			hostDB.ReplaceRegistry (string.Empty);
			hostDB.eyl ();
		}

		public void RenameHost (int hostID, string newName)
		{
			ViewToken hostDB = (ViewToken)GetHost (hostID);
			hostDB.ReplaceRegistry (newName);
		}

		/// <summary>
		/// The session writes Entities and Hosts, then ReplaceRegistry runs with the same progress.
		/// Cancellation is checked after each step and throws OperationCanceledException, leaving
		/// RequiresImportToStart set.
		/// </summary>
		public void PersistEntities (String progressLoaderID)
		{
			ProgressInfo progress = application.fac (progressLoaderID);
			this.session.HideOptions (Entities, Hosts, progress);
			progress.CancelTokenSource.Token.ThrowIfCancellationRequested ();
			ReplaceRegistry (progress);
			progress.CancelTokenSource.Token.ThrowIfCancellationRequested ();
			RequiresImportToStart = false;
		}

		public bool RequiresEntireDataAggregation ()
		{
			return EntireDataAggregationRequired;
		}

		private CollectorSettings GetSettings ()
		{
			return settings;
		}

		private void OnRouteBuilderError (Exception a) {
			TraceError (a);
		}

		/// <summary>
		/// The collector ID is stamped even when nothing subscribes.
		/// </summary>
		private void OnNextTraceStarted (INextTraceStartedEventArgs a) {
			a.CollectorID = CollectorId;
			if (NextTraceStarted == null)
				return;
			NextTraceStarted (a);
		}

		private void ResolveDnsAfterModeChange () {
			ResolveTargetHost (true);
		}

		private void ResolveDnsAfterStart () {
			ResolveTargetHost (true);
		}

		private static bool IsIPv4 (IPAddress a) {
			return a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
		}

		private static bool IsIPv6 (IPAddress a) {
			return a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
		}

		private bool IsCurrentTargetAddress (IPAddress a) {
			return a.Equals (TargetHost.IPAddress);
		}

		/// <summary>
		/// Disposes the fired one-shot timer and resolves again only while not cancelled, running
		/// and in Auto; ResolveTargetHost then arms the next timer.
		/// </summary>
		private void OnDnsTimer (object a) {
			if (dnsTimer != null)
				dnsTimer.Dispose ();
			if (!cancellation.IsCancellationRequested && Status == CollectorStatus.Running && GetDynamicDnsMode () == DynamicDnsMode.Auto) {
				ResolveTargetHost (true);
			}
		}

		/// <summary>
		/// Runs from the cancellation registration made in ResolveTargetHost.
		/// </summary>
		private void DisposeDnsTimer () {
			if (dnsTimer != null)
				dnsTimer.Dispose ();
		}

		/// <summary>
		/// Used as the GetCompleteSamples filter for ranged and full exports, and keeps only
		/// complete samples.
		/// </summary>
		private static bool IsCompleteInRange (SolutionSite a)
		{
			return a.IsComplete;
		}

		private static bool IsCompleteSample (SolutionSite a)
		{
			return a.IsComplete;
		}
	}
}
