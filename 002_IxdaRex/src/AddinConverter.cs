/*
 * Tracks the time window shown for one host of a collector, keeps a tick-keyed cache of latency
 * buckets filled by a background loop, and turns that cache into a fixed-size array of plot points
 * and a latency axis scale. Setting a view property raises ViewChanged, which Initialize wires to
 * RequestReload. That signals the event LoaderLoop waits on, and LoaderLoop then calls LoadData,
 * which snapshots the view under the cache lock and calls ApplyLoadedData to fetch buckets and
 * merge them into cache.managerMap. BuildPlotPoints reads the same map under the same lock, so the
 * loader thread and the caller share it. Initialize must run before StartLoading and before
 * members that read Collector, Host or GraphTemporals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex
{
	public sealed partial class AddinConverter
	{
		public delegate void FunctionLoader (int hopNumber, IHost host);
		public delegate void DialogConverter (int hostID);
		public delegate void MethodSet (bool isLoading);
		public delegate void OptionsSet (AddinConverter sender, DateTime ViewRightTime, TimeSpan ViewPeriod);
		public delegate void NodeTable (DateTime mostRecentTime);
		public delegate void QueueInfo (float maxLatency);
		public delegate float StreamSettings (AddinConverter tgViewModel);

		public event TemplateDesigner LoadFailed;
		public event MethodSet LoadingStateChanged;
		public event DialogConverter DataLoaded;
		public event OptionsSet ViewChanged;
		public event QueueInfo MaxLatencyChanged;
		public event NodeTable MostRecentTimeChanged;
		public event EventHandler<ushort> HopNumberChanged;
		public event Action ActionRequested;

		public OutlineSettings TickMarks { get; private set; }

		public QueueSite InvokeOnMainThread { get; set; }

		string preferredName = string.Empty;
		/// <summary>
		/// Stays -1 until a positive count is assigned; LoadData does nothing while it is not
		/// positive.
		/// </summary>
		int plotPointCount = -1;
		StubInvoker cache = new StubInvoker ();
		List <IComment> comments = new List <IComment> ();
		/// <summary>
		/// Starts true so the first comment query fetches from the collector; it is set again when
		/// Collector is replaced or comments change.
		/// </summary>
		bool commentsDirty = true;
		float maxLatency;
		/// <summary>
		/// Snapshot of the last applied load; LoadData skips a new request when HasChanged finds it
		/// identical to this one.
		/// </summary>
		ConditionHelper lastRequest = new ConditionHelper ();
		/// <summary>
		/// Reused between BuildPlotPoints calls and reallocated only when its length changes, so
		/// callers get the same array back and the next call overwrites it.
		/// </summary>
		DeploymentContext[] plotPointBuffer;
		bool loaderStarted;
		/// <summary>
		/// Created signalled, so the loop's first WaitOne returns at once and a load runs as soon
		/// as the loop starts; several Set calls before the loop wakes produce one load.
		/// </summary>
		AutoResetEvent reloadSignal = new AutoResetEvent (true);
		CancellationTokenSource cancellation = new CancellationTokenSource ();
		/// <summary>
		/// NaN never equals anything, so the first GetLatencyScale call always computes a scale.
		/// </summary>
		float lastMaxLatency = float.NaN;
		double lastHeight = double.NaN;
		GroupCollection latencyScale;

		TimeSpan viewPeriod;
		DateTime viewRightTime;
		DateTime mostRecentTime;
		DateTime oldestPossibleTime;
		int hopNumber;
		/// <summary>
		/// When set, GetEffectiveMaxLatency returns its value instead of MaxLatency.
		/// </summary>
		public StreamSettings MaxLatencyProvider;

		ICollector collector;
		public ICollector Collector {
			get {return collector;}
			set {
				collector = value;
				commentsDirty = true;
			}
		}
		/// <summary>
		/// Queries the collector on every read, so Collector must already be set.
		/// </summary>
		public bool IsRunning { get {return Collector.GetStatus () == CollectorStatus.Running;} }

		public AddinFactory GraphTemporals { get; private set; }

		public IHost Host { get; private set; }

		public string DisplayName {get {
			// The preferred name wins only when the host name is non-empty and differs from it;
			// otherwise the IP address text is used, or "Error" when the host or address is
			// missing.
			if (Host != null && Host.PreferredName != null && !string.IsNullOrEmpty (Host.HostName) && Host.PreferredName != Host.HostName) 
				return Host.PreferredName;
			else
				return Host == null || Host.IPAddress == null ? "Error" : Host.IPAddress.ToString ();
		}}

		public string Key { get; private set; }

		public LicenseStatusMode EffectiveMode { get; private set; }

		public event FunctionLoader HostChanged;
		public event Action<AddinConverter> HostActionRequested;
		public int HopNumber {
			get {return hopNumber;}
			set {
				// Both events fire only on a real change; the ushort cast wraps values outside 0
				// to 65535.
				if (value != hopNumber) {
					hopNumber = value;

					if (HopNumberChanged != null)
						HopNumberChanged (this, (ushort)HopNumber);

					if (HostChanged != null)
						HostChanged (HopNumber, Host);
				}
			}
		}

		Func<bool> isJitterEnabled;
		public Func<bool> IsJitterEnabled { get {return isJitterEnabled;} set {isJitterEnabled = value;} }

		public bool JitterEnabled {get {
			// A missing callback counts as jitter off.
			var jitterEnabled = IsJitterEnabled != null ? (bool?)IsJitterEnabled () : default(bool?);
			return jitterEnabled.HasValue && jitterEnabled.Value;
		}}

		IHostEvents hostEvents;
		void OnHostNameChanged (IHostNameResolutionArgs args) {
			// The looked-up host only gates the refresh; RefreshPreferredName compares this
			// converter's own Host.
			var host = Collector.GetHost (args.HostID);
			if (host != null)
				RefreshPreferredName ();
		}
		public void RefreshPreferredName ()
		{
			// HostChanged fires only when the name differs from the one seen at the last refresh.
			if (Host.PreferredName != preferredName) {
				preferredName = Host.PreferredName;

				if (HostChanged != null)
					HostChanged (HopNumber, Host);
			}
		}

		public TimeSpan ViewPeriod { get {return viewPeriod;} set {
				if (value != viewPeriod) {
					viewPeriod = value;

					if (ViewChanged != null)
						ViewChanged (this, ViewRightTime, ViewPeriod);
				}
			} }

		/// <summary>
		/// An unset value (zero ticks) reads as the current UTC time, so the view follows now until
		/// a time is assigned.
		/// </summary>
		public DateTime ViewRightTime { get {return viewRightTime.Ticks > 0 ? viewRightTime : DateTime.UtcNow;} set {
				if (viewRightTime != value) {
					viewRightTime = value;
					if (ViewChanged != null)
						ViewChanged (this, viewRightTime, viewPeriod);
				}
			} }
		/// <summary>
		/// Example: ViewPeriod 10 min gives 2 min of slack; with OldestPossibleTime 12:00, minTime
		/// is 11:58. A right time of 12:05 has left 11:55, so it moves to 12:08; if MostRecentTime
		/// is 12:06 it is then cut to 12:06, so the upper bound wins when both apply. Nothing is
		/// assigned here.
		/// </summary>
		public DateTime ClampViewRightTime (DateTime rightTime) {
			var leftTime = rightTime - ViewPeriod;
			// Allow the view to start up to 20% of ViewPeriod before the oldest data
			var maxTicks = (long) (ViewPeriod.Ticks * .2f);
			var minTime = OldestPossibleTime.AddTicks (-maxTicks);

			if (leftTime < minTime)
				rightTime = minTime + ViewPeriod;

			if (rightTime > MostRecentTime) {
				// MinValue means no recent sample is known, so no upper bound is applied.
				if (MostRecentTime != DateTime.MinValue)
					rightTime = MostRecentTime;
			}

			return rightTime;
		}
		public void ResumeLive ()
		{
			// Only Fixed is switched; any other mode is kept.
			if (GraphTemporals.Mode == AddinFactory.RangeMode.Fixed)
				GraphTemporals.Mode = AddinFactory.RangeMode.Live;
			GraphTemporals.AutoScroll = true;
			JumpToMostRecent ();
		}
		public void JumpToMostRecent ()
		{
			ViewRightTime = MostRecentTime;
		}
		public void RaiseViewChanged ()
		{
			if (ViewChanged != null)
				ViewChanged (this, viewRightTime, viewPeriod);
		}
		public DateTime ViewLeftTime { get {
			// Subtracting a period from MinValue would fall below the DateTime range and throw, so
			// an unset view maps to MinValue.
			return ViewRightTime == DateTime.MinValue ? DateTime.MinValue : ViewRightTime - ViewPeriod;
		} }
		/// <summary>
		/// Assigning this raises no event and requests no reload.
		/// </summary>
		public DateTime OldestPossibleTime { get {return oldestPossibleTime;} set {oldestPossibleTime = value;} }
		public DateTime MostRecentTime { get {return mostRecentTime;} set {
			if (mostRecentTime != value) {
				mostRecentTime = value;

				if (MostRecentTimeChanged != null)
					MostRecentTimeChanged (value);
			}
		} }
		public int PlotPointCount {
			get {return plotPointCount;}
			set {
				// Non-positive counts are ignored, not stored.
				if (value <= 0)
					return;
				if (plotPointCount != value) {
					plotPointCount = value;
					if (ViewChanged != null)
						ViewChanged (this, ViewRightTime, ViewPeriod);
				}
			}
		}

		/// <summary>
		/// Example: a 60 s window with 120 points places a time 15 s after the left edge at 15 / 60
		/// * 120 = 30. A zero-width view returns 0 instead of dividing by zero.
		/// </summary>
		public double GetPlotPosition (DateTime time) {
			if (ViewRightTime == ViewLeftTime)
				return 0;

			return (time - ViewLeftTime).TotalSeconds / (ViewRightTime - ViewLeftTime).TotalSeconds * PlotPointCount;
		}

		/// <summary>
		/// Integer division drops the remainder: a 10 min period (6,000,000,000 ticks) over 700
		/// points gives 8,571,428 ticks per point.
		/// </summary>
		public long TicksPerPoint { get { return ViewPeriod.Ticks / PlotPointCount; } }

		public float GetEffectiveMaxLatency () {
			return MaxLatencyProvider != null ? MaxLatencyProvider (this) : MaxLatency;
		}

		public void RaiseMaxLatencyChanged ()
		{
			if (MaxLatencyChanged != null)
				MaxLatencyChanged (maxLatency);
		}
		public float MaxLatency {
			get {return maxLatency;}
			set {
				// Zero is ignored, so once set this never returns to zero; Initialize writes -1
				// straight into the field without raising the event.
				if (maxLatency != value)
					if (value != 0) {
						maxLatency = value;
						RaiseMaxLatencyChanged ();
					}
			}
		}

		/// <summary>
		/// Collector "abc" and host 5 give "abc-5".
		/// </summary>
		public static string MakeKey (string collectorId, int hostId){return string.Concat(collectorId, "-", hostId);}

		public void Initialize (ICollector collector, IHost host, RegistryCollection settings, AddinFactory graphTemporals, LicenseStatusMode mode) {
			Collector = collector;
			// Collector must be assigned first because host events are looked up through it.
			hostEvents = Collector.GetHostEvents (host.HostID);
			hostEvents.HostNameChanged += OnHostNameChanged;

			Collector.CommentsChanged += OnCommentsChanged;

			EffectiveMode = mode;

			TickMarks = new OutlineSettings (this, settings);

			GraphTemporals = graphTemporals;

			// Fields are written directly so no ViewChanged fires during setup.
			viewRightTime = GraphTemporals.FocusEnd;
			viewPeriod = GraphTemporals.FocusPeriod;

			Key = MakeKey (collector.CollectorId, host.HostID);

			Host = host;

			maxLatency = -1;
			// Without recorded sample times (MinValue), both bounds fall back to the current right
			// edge.
			oldestPossibleTime = GraphTemporals.FirstSampleTime != DateTime.MinValue ? GraphTemporals.FirstSampleTime : ViewRightTime;
			mostRecentTime = GraphTemporals.LatestSampleTime != DateTime.MinValue ? GraphTemporals.LatestSampleTime : ViewRightTime;

			// Subscribed last, so nothing in Initialize itself triggers a reload.
			ViewChanged += OnViewChanged;
		}

		public void StartLoading () {
			if (loaderStarted)
				return;
			// The flag is never cleared, so the loop is started at most once per instance, even
			// after it has ended.
			loaderStarted = true;

			Task.Factory.StartNew (LoaderLoop, TaskCreationOptions.LongRunning);
		}

		void OnCommentsChanged (ICommentChangeArgs args) {
			// Dirty makes the next comment query refetch, and the raised view change also requests
			// a reload through OnViewChanged.
			commentsDirty = true;
			RaiseViewChanged ();
		}

		public void RaiseHostActionRequested () {
			HostActionRequested (this);
		}
		public void RaiseActionRequested () {
			if (ActionRequested != null)
				ActionRequested ();
		}

		public void RequestReload () {
			reloadSignal.Set ();
		}

		Tuple<FunctionHelper, ConditionHelper> BuildLoadRequest () {
			// Taken under the cache lock so the contained range and the view values form one
			// consistent snapshot against the loader thread.
			lock (cache.managerMap) {
				var context = new ConditionHelper () {
					OldestContained = cache.get_IncreaseConfig (),
					NewestContained = cache.get_RebuildControl (),
					ViewLeftTicks = ViewLeftTime.Ticks,
					ViewRightTicks = ViewRightTime.Ticks,
					TicksPerPoint = TicksPerPoint,
					OldestPossibleTicks = OldestPossibleTime.Ticks,
					MostRecentTicks = MostRecentTime.Ticks,
					PlotPointCount = PlotPointCount,
					ViewPeriod = ViewPeriod,
					JitterEnabled = JitterEnabled,
				};

				var helper = cache.IncreaseConfig (ViewPeriod, PlotPointCount, JitterEnabled, ViewLeftTime,
					ViewRightTime, OldestPossibleTime, MostRecentTime, TicksPerPoint);

				return Tuple.Create (helper, context);
			}
		}

		Tuple<FunctionHelper, ConditionHelper> BuildLoadRequestWithTimeout () {
			// Wraps BuildLoadRequest for LoadData, passing a six-second value.
			return RunWithTimeout<Tuple<FunctionHelper, ConditionHelper>> (BuildLoadRequest, TimeSpan.FromSeconds(6));
		}

		public void LoadData (bool force)
		{
			if (PlotPointCount <= 0)
				return;

			Tuple<FunctionHelper, ConditionHelper> data = null;
			try {
				data = BuildLoadRequestWithTimeout ();
			} catch (TimeoutException) {
				// A non-forced load gives up; a forced one continues down the null-data path.
				if (!force)
					return;
			}

			if (data != null)
			{
				var helper = data.Item1;
				var context = data.Item2;

				// Skips when the helper says so, the range is empty, or nothing differs from the
				// last applied snapshot, such as a view event with unchanged values.
				if (helper.UncheckView() || helper.Start >= helper.End || !lastRequest.HasChanged (context))
					return;
				
				ApplyLoadedData (helper, context);
				// ApplyLoadedData has already written the cache's contained range into context, so
				// the stored snapshot reflects the cache after the merge.
				lastRequest = context;
			} else if (data == null && force) {
				// The forced path rebuilds the request inside one lock and applies it without the
				// unchanged-request check.
				lock (cache.managerMap) {
					cache.IncreaseConfig();
					data = BuildLoadRequest();
				}
				ApplyLoadedData (data.Item1, data.Item2);
				lastRequest = data.Item2;
			}
		}

		void LoaderLoop () {
			Thread.CurrentThread.Name = nameof (LoaderLoop);

			try {
				while (true) {
					// Checked after each wake, so Shutdown's cancel followed by Set makes a
					// waiting loop exit.
					reloadSignal.WaitOne ();
					if (cancellation.IsCancellationRequested || Collector.GetStatus () == CollectorStatus.Closed)
						return;
					LoadData (false);
				}
			} catch (ThreadAbortException) {
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				// Any other exception ends the loop and is reported; since loaderStarted stays
				// true, StartLoading will not restart it.
				if (LoadFailed != null)
					LoadFailed (ex);
			}
		}

		private void ApplyLoadedData (FunctionHelper a, ConditionHelper b) {
			var ct = new ContextTree ();

			if (LoadingStateChanged != null)
			    LoadingStateChanged (true);

			var oldest = new DateTime (a.Start);
			var newest = new DateTime (a.End);

			// Cache entries more than five view periods beyond either edge are trimmed below;
			// minTicks is kept on ct for the Where predicate.
			var ticks = b.ViewPeriod.Ticks * 5;
			// We don't know what ViewLeftTicks is, because at extreme zoom levels ViewLeft = ViewRight.
			ct.minTicks = b.ViewLeftTicks - ticks;
			var maxTicks = b.ViewRightTicks + ticks;

			// A closed collector stops the load before any fetch.
			if (Collector.GetStatus () == CollectorStatus.Closed)
				return;

			bool recalc = false;
			// If the helper's range reaches beyond the keep range, fetch the view widened by a
			// third instead. Example: a 60 min view over 600 points has 6 s per point; a third is
			// 20 min, already a whole number of points, so the fetch spans left minus 20 min to
			// right plus 20 min.
			if (oldest.Ticks < ct.minTicks || newest.Ticks > maxTicks) {
				recalc = true;
				var bufferTicks = (b.ViewRightTicks - b.ViewLeftTicks) / 3;
				bufferTicks -= bufferTicks % b.TicksPerPoint;

				oldest = new DateTime (b.ViewLeftTicks - bufferTicks);
				newest = new DateTime (b.ViewRightTicks + bufferTicks);

				//eek! this is hakky...
				b.NewestContained = long.MinValue;
				b.OldestContained = long.MinValue;
			}

			// Fetched outside the lock so the lock is held only for the merge.
			var dpb = Collector.GetDataPointBuckets (Host.HostID, oldest, newest, b.TicksPerPoint, b.JitterEnabled);

			lock (cache.managerMap) {
				// Any change of range, point count, period or jitter setting invokes
				// cache.IncreaseConfig; otherwise existing entries are trimmed to the keep range.
				if (recalc || cache.PlotPointCount != b.PlotPointCount || b.ViewPeriod != cache.ViewPeriod || cache.JitterEnabled != b.JitterEnabled) {
				    cache.IncreaseConfig ();
				} else {
					var removed_start = 0;
					var removed_end = 0;

					// The entry chosen by ConditionSerializer.IncreaseConfig from those at or
					// before minTicks is where the first trim loop stops, so it survives despite
					// being older than minTicks.
					var kv = ConditionSerializer.IncreaseConfig (cache.managerMap.Where(ct.IsAtOrBefore), GetKey);

					while (cache.managerMap.Count > 0 && cache.managerMap.Keys[0] < ct.minTicks && cache.managerMap.Keys[0] != kv.Key) {
						cache.managerMap.RemoveAt (0);
						removed_start++;
					}
					while (cache.managerMap.Count > 0 && cache.managerMap.Keys[cache.managerMap.Count-1] > maxTicks) {
						cache.managerMap.RemoveAt (cache.managerMap.Count-1);
						removed_end++;
					}
				}

				if (dpb != null)
				foreach (var dp in dpb.Points) {
					// Points are placed back from newest by UnitNumber: unit 0 lands on newest and
					// unit 3 three points earlier; an existing key is overwritten.
					long ticks2 = b.TicksPerPoint * dp.UnitNumber;
					var mytime = newest - TimeSpan.FromTicks (ticks2);

					cache.managerMap [mytime.Ticks] = dp;
				}

				// Records the range the cache actually holds, or MinValue when it is empty.
				b.OldestContained = cache.managerMap.Count == 0 ? long.MinValue : cache.managerMap.Keys [0];
				b.NewestContained = cache.managerMap.Count == 0 ? long.MinValue : cache.managerMap.Keys [cache.managerMap.Count - 1];

				// Stored so the next merge can tell whether these settings changed.
				cache.JitterEnabled = b.JitterEnabled;
				cache.PlotPointCount = b.PlotPointCount;
				cache.ViewPeriod = b.ViewPeriod;
			}
			// Events fire after the lock is released and are skipped if the collector closed
			// meanwhile.
			if (Collector.GetStatus () != CollectorStatus.Closed) {
				if (LoadingStateChanged != null)
				    LoadingStateChanged (false);

				if (DataLoaded != null)
					DataLoaded (Host.HostID);
			}
		}

		private sealed class SymbolQueue<A>
		{
			internal Func<A> func;
			internal A result;

			internal void Run() {
				result = func();
			}
		}

		/// <summary>
		/// Fills PlotPointCount + 2 slots, walking from the newest slot to the oldest; each slot
		/// takes the earliest cached bucket whose key is at or after the slot time. Returns an
		/// empty array when the view is unset or the cache is empty.
		/// </summary>
		public DeploymentContext[] BuildPlotPoints()
		{
			float maxLatency = 0;

			lock (cache.managerMap) {
				if (ViewRightTime == DateTime.MinValue || cache.managerMap.Count == 0)
					return System.Array.Empty<DeploymentContext>();

				const int dps = 2;
				int plotPoints = PlotPointCount + dps;

				if (plotPointBuffer == null || plotPointBuffer.Length != plotPoints)
					plotPointBuffer = new DeploymentContext [plotPoints];

				for (int i = 0; i < plotPointBuffer.Length; i++) {
					var dp = plotPointBuffer[i];

					if (dp == null)
 						plotPointBuffer[i] = dp = new DeploymentContext ();
					else
						dp.Reset ();
				}

                // Slot i sits at ViewLeftTime + (i + 1) * TicksPerPoint, one point right of the
                // left edge.
                long viewLeftMargin_ticks = TicksPerPoint;

				long viewLeftMargin = viewLeftMargin_ticks;

				int count = cache.managerMap.Keys.Count;
				if (count == 0)
					return plotPointBuffer;

				var dateLayout = GetPointTicks (plotPoints - 1, viewLeftMargin);
				var centerTicks = dateLayout;
				// A miss yields the complement of the first larger key's index; past the last key
				// it is clamped to the last entry.
				var index = cache.managerMap.Keys.ToList ().BinarySearch (centerTicks);
				if (index < 0) {
					index = ~index;
					if (index == cache.managerMap.Keys.Count)
						index--;
				}

				centerTicks = cache.managerMap.Keys[index];
				var buck = cache.managerMap.Values[index];

				int first_displayed_index = -1;
				for (int i = plotPoints - 1; i >= 0; i--)
				{
					var dp = plotPointBuffer[i];

					var tagTicks = GetPointTicks(i, viewLeftMargin);

					// Steps back while the earlier key still reaches the slot time, keeping the
					// earliest qualifying bucket.
					while (index > 0) {
						if (cache.managerMap.Keys[index - 1] >= tagTicks) {
							index--;

							buck = cache.managerMap.Values[index];
							centerTicks = cache.managerMap.Keys[index];

							continue;
						} else
							break;
					}

					// The bucket ends before this slot, so the slot stays reset.
					if (centerTicks < tagTicks)
						continue;

					// When the walk leaves a displayed start-trace bucket, the later neighbour
					// slot is flagged not participating.
					if (first_displayed_index > -1 && first_displayed_index != index && i < plotPoints-1) {
						plotPointBuffer[i+1].HasNotParticipating = true;
						first_displayed_index = -1;
					}

					// The slot lies before the bucket's period, so only its first sample is used
					// (count 1), or a start-trace bucket is flagged; at the first cache entry the
					// walk stops and older slots stay reset.
					if (tagTicks < centerTicks - buck.Period) {
						if (index == 0)
							break;

						if (buck.IsStartTrace) {
							dp.HasNotParticipating = true;
						} else {
							dp.AverageLatency = buck.FirstLatency;
							dp.Jitter = buck.Jitter;
							dp.LatencyCount = 1;
							dp.LostPacketCount = (short)(GroupLoader.RebuildControl(buck.FirstLatency) ? 1 : 0);
							dp.HasNotParticipating = buck.FirstIsNotParticipating;
						}
						first_displayed_index = -1;
					} else {
						dp.AverageLatency = buck.AverageLatency;
						dp.Jitter = buck.Jitter;
						dp.LatencyCount = buck.LatencyCount;
						dp.LostPacketCount = buck.LostPacketCount;
						dp.HasNotParticipating = buck.HasNotParticipating;
						first_displayed_index = buck.IsStartTrace ? index : -1;
					}

					dp.Jitter = buck.Jitter;

					dp.BucketNumber = i;
					dp.Modified = true;

					if (dp.AverageLatency > maxLatency)
						maxLatency = dp.AverageLatency;
				}

				// For each filled slot, the connector becomes the smallest non-negative neighbour
				// value below its own; next is the earlier slot and prev the later one.
				for (int i = 0; i < plotPointBuffer.Length; i++) {
					var dp = plotPointBuffer[i];
					if (!dp.Modified)
						continue;

					var prev = i + 1 < plotPointBuffer.Length ? plotPointBuffer[i+1] : null;
					var next = i > 0 ? plotPointBuffer[i-1] : null;

					if (next != null)
					{
						if (dp.AverageLatency > next.AverageLatency && next.AverageLatency >= 0)
							dp.AverageLatencyConnector = next.AverageLatency;

						if (dp.Jitter > next.Jitter && next.Jitter >= 0)
							dp.JitterConnector = next.Jitter;
					}

					if (prev != null) {
						if (dp.AverageLatency > prev.AverageLatency && prev.AverageLatency >= 0 && (float.IsNaN(dp.AverageLatencyConnector) || prev.AverageLatency < dp.AverageLatencyConnector))
							dp.AverageLatencyConnector = prev.AverageLatency;

						if (dp.Jitter > prev.Jitter && prev.Jitter >= 0 && (float.IsNaN(dp.JitterConnector) || prev.Jitter < dp.JitterConnector))
							dp.JitterConnector = prev.Jitter;
					}
				}

				// Rounds the peak up to a tidy value: 0.137 becomes 0.14, 2.31 becomes 2.4, 7.2
				// becomes 8, and 43 becomes 50 + 10 = 60.
				if (maxLatency < 0.2) {
					maxLatency = (float)Math.Ceiling (maxLatency * 100) / 100f;
				} else if (maxLatency < 4) {
					maxLatency = (float)Math.Ceiling (maxLatency * 10) / 10f;
				} else if (maxLatency < 10) {
					maxLatency = (float)Math.Ceiling (maxLatency);
				} else {
					maxLatency = (float)Math.Ceiling (maxLatency / 10) * 10 + 10;
				}

				// Grows at once but shrinks only when more than 15% lower: from 60, a new 50 gives
				// 0.167 and shrinks, 52 gives 0.133 and stays. The setter, and so
				// MaxLatencyChanged, runs while the cache lock is held.
				if (maxLatency > MaxLatency) {
					MaxLatency = maxLatency;
				} else {
					if ((MaxLatency - maxLatency) / MaxLatency > 0.15) {
						MaxLatency = maxLatency;
					}
				}

				return plotPointBuffer;
			}
		}

		/// <summary>
		/// Cached on height b and effective max latency. Example: b 300, max 60 gives increment 6,
		/// rounded up to step 75, so 7.5; round(60 / 7.5) = 8 lines spaced 37.5 apart, and the
		/// eighth, at 0, is dropped, leaving 7 heights.
		/// </summary>
		public GroupCollection GetLatencyScale (DisplaySettings a, double b) {
			var c = GetEffectiveMaxLatency();

			if (lastHeight == b && lastMaxLatency == c)
				return latencyScale;

			lastMaxLatency = c;
			lastHeight = b;

			var heights = new List<float> ();
			// At most 10 labels, fewer when b is under 300.
			var txtIncHeight = b / 30;
			if (txtIncHeight > 10)
				txtIncHeight = 10;

			double inc = c / txtIncHeight;

			// Ghetto rounding to the nearest significant digit for inc
			int num_digits = (int)Math.Round (Math.Log10 (inc));
			// Keeps two significant digits, then snaps up to 10, 20, 25, 50, 75 or 100.
			int sig_inc = (int)Math.Round (inc / Math.Pow (10, num_digits - 1));
			if (sig_inc < 10)
			{
				sig_inc *= 10;
				num_digits--;
			}
			if (sig_inc <= 10)
				sig_inc = 10;
			else if (sig_inc <= 20)
				sig_inc = 20;
			else if (sig_inc <= 25)
				sig_inc = 25;
			else if (sig_inc <= 50)
				sig_inc = 50;
			else if (sig_inc <= 75)
				sig_inc = 75;
			else
				sig_inc = 100;

			inc = Math.Round (sig_inc/10f, 2) * Math.Pow (10, num_digits);
			txtIncHeight = Math.Round (c / inc);
			var adjust = b / ((c / inc));

			for (int i = 1; i <= txtIncHeight; i++)
			{
				var height = (float) (b - i * adjust);

				// Lines within 10 of zero are left out.
				if (height > 10)
					heights.Add (height);
			}

			latencyScale = new GroupCollection (){LatencyHeights = heights, LatencyIncrement = (float)inc};

			if (num_digits < 0) {
				int precision = -num_digits;
				// Raises precision until the scaled increment is whole, capped at 10 decimals.
				while (Math.Round (inc*Math.Pow (10, precision)) != inc*Math.Pow (10, precision) && precision < 10)
					precision++;
				latencyScale.FormatString = string.Concat ("{0:f", precision, "} ms");
			}
			
			return latencyScale;
		}

		/// <summary>
		/// Plain-value snapshot of a load request, compared field by field to decide whether a
		/// reload is needed.
		/// </summary>
		public sealed class ConditionHelper
		{
			public long OldestContained {get;set;}
			public long NewestContained {get;set;}
			public long ViewLeftTicks {get;set;}
			public long ViewRightTicks {get;set;}
			public long TicksPerPoint {get;set;}

			public long OldestPossibleTicks {get;set;}
			public long MostRecentTicks {get;set;}

			public int PlotPointCount {get;set;}
			public TimeSpan ViewPeriod {get;set;}

			public bool JitterEnabled {get;set;}

			public bool HasChanged(ConditionHelper other)
			{
				return !(OldestContained == other.OldestContained && NewestContained == other.NewestContained &&
				         ViewLeftTicks == other.ViewLeftTicks && ViewRightTicks == other.ViewRightTicks && TicksPerPoint == other.TicksPerPoint &&
				         OldestPossibleTicks == other.OldestPossibleTicks && MostRecentTicks == other.MostRecentTicks && 
				         PlotPointCount == other.PlotPointCount && JitterEnabled == other.JitterEnabled);
			}
		}

		public sealed class GroupCollection
		{
			public List<float> LatencyHeights {get;set;}
			public float LatencyIncrement {get;set;}
			public string FormatString {get;set;}

			public GroupCollection () {
				// Whole milliseconds unless GetLatencyScale sets a decimal format.
				FormatString = "{0:n0} ms";
			}
		}

		/// <summary>
		/// With origin 0 and 10 ticks per point, tick 25 gives ceiling 3 and floor 2; integer
		/// division truncates toward zero.
		/// </summary>
		public int CeilingIndex(long ticks, long originTicks, long ticksPerPoint) {
			return (int)((ticks - originTicks + ticksPerPoint - 1) / ticksPerPoint);
		}
		public int FloorIndex(long ticks, long originTicks, long ticksPerPoint) {
			return (int)((ticks - originTicks) / ticksPerPoint);
		}

		public int GetPointIndex(long ticks) {
			return FloorIndex (ticks, ViewLeftTime.Ticks, TicksPerPoint);
		}
		public int GetPointIndex (DateTime time) {return GetPointIndex (time.Ticks);}

		public DateTime GetPointTime (int index) {
			return ViewLeftTime + TimeSpan.FromTicks (index * TicksPerPoint);
		}

		public long GetPointTicks (int index) {
			return ViewLeftTime.Ticks + index * TicksPerPoint;
		}
		/// <summary>
		/// BuildPlotPoints uses this variant to shift every slot by one point.
		/// </summary>
		public long GetPointTicks (int index, long offsetTicks) {
			return ViewLeftTime.AddTicks (offsetTicks).Ticks + index * TicksPerPoint;
		}

		public void SetAdhocEndTime (DateTime endTime)
		{
			// Switching to Fixed lets ResumeLive later return to Live.
			GraphTemporals.Mode = AddinFactory.RangeMode.Fixed;
			GraphTemporals.FocusEnd = endTime;
		}

		public bool TrimFrom (DateTime time) {
			var removed = false;

			lock (cache.managerMap) {
				// Drops entries from the newest end; raises no event and requests no reload.
				while (cache.managerMap.Count > 0 && cache.managerMap.Keys[cache.managerMap.Count - 1] >= time.Ticks) {
					cache.managerMap.RemoveAt (cache.managerMap.Count - 1);
					removed = true;
				}
			}

			return removed;
		}

		public IComment FindComment (DateTime time, double minutes, bool refresh = true) {return FindComment (time, TimeSpan.FromMinutes (minutes), refresh);}
		/// <summary>
		/// Returns the first comment in list order within the tolerance, not the nearest; with
		/// refresh false a dirty list is still used.
		/// </summary>
		public IComment FindComment (DateTime time, TimeSpan tolerance, bool refresh = true) {
			IComment comment = null;

			if (commentsDirty && refresh) {
				comments = Collector.GetComments ();
				commentsDirty = false;
			}

			foreach (var comm in comments) {
				if ((time - comm.Date).Duration () < tolerance) {
					comment = comm;
					break;
				}
			}

			return comment;
		}

		public List<IComment> GetVisibleComments (bool refresh = true)
		{
			if (commentsDirty && refresh) {
				comments = Collector.GetComments ();
				commentsDirty = false;
			}

			var visible = new List<IComment>();

			foreach (var c in comments) {
				if (c.Date <= ViewRightTime) {
					// Both window edges are inclusive.
					if (c.Date >= ViewLeftTime)
						visible.Add (c);
				}
			}

			return visible;
		}

		public void Shutdown()
		{
			// Cancel comes before Set so the woken loop sees the cancellation and exits.
			cancellation.Cancel ();
			reloadSignal.Set ();

			var s = Collector != null ? Collector.GetStatus () : default(CollectorStatus?);
			// Unsubscribes only while the collector is running or paused.
			if (s == CollectorStatus.Running || s == CollectorStatus.Paused)
				hostEvents.HostNameChanged -= OnHostNameChanged;
		}

		static A RunWithTimeout<A>(Func<A> action, TimeSpan timeout) {
			return action ();
		}

		/// <summary>
		/// Every view change requests a reload; the event coalesces bursts into one load.
		/// </summary>
		void OnViewChanged (AddinConverter sender, DateTime viewRightTime, TimeSpan viewPeriod) {RequestReload ();}

		static long GetKey(KeyValuePair<long, IDataPointBucket> entry) { return entry.Key; }
		/// <summary>
		/// Holds the keep-range lower bound so its method can serve as the predicate passed to
		/// Where.
		/// </summary>
		sealed class ContextTree {
			internal long minTicks;

			internal bool IsAtOrBefore (KeyValuePair<long, IDataPointBucket> entry) { return entry.Key <= minTicks; }
		}
	}
}
