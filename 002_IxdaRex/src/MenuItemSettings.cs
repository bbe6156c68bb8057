/*
 * Runs repeated route traces toward one target host and turns probe replies into per-hop reports.
 * StartTrace picks a hop count from earlier traces, registers a pending entry under a new trace
 * number, sends one probe per hop to the scheduler and schedules its own next run. ProcessResult
 * matches each reply to its pending trace, fills in that trace's route and latencies, copies hop
 * replies into other pending traces, and then either sends probes for more hops or stores the
 * finished route and removes the entry. Route and sample changes happen under a lock on the target
 * data object, and PopularRoutes has its own lock. Hop reports and completion events are raised
 * after that lock is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public sealed class MenuItemSettings
	{
		/// <summary>
		/// Invoked once per StartTrace, when set, with the new trace's number, start time and
		/// interval.
		/// </summary>
		public PathSet TraceStarted;

		/// <summary>
		/// Receives one ControlLayout per reported hop; while it is null, ReportHop returns without
		/// building anything.
		/// </summary>
		public MethodInvoker HopResultReady;

		/// <summary>
		/// While this is Paused, StartTrace still runs the current trace but schedules no next one.
		/// </summary>
		public CollectorStatus Status;

		public static int SharedValue;

		/// <summary>
		/// Read again at the start of every trace and every extension, so settings changes take
		/// effect on the next probes sent.
		/// </summary>
		private Func<CollectorSettings> settingsProvider;

		private DatabaseEventArgs targetData;

		private Hosts hosts;

		private ConfigType scheduler;

		private string collectorId;

		/// <summary>
		/// Host ID list last attached to a hop report; RouteChanged compares against it so an
		/// unchanged route is not sent again.
		/// </summary>
		private int[] lastRouteHostIds;

		/// <summary>
		/// Trace number of the last report that carried route IDs; reports from older traces never
		/// resend the route.
		/// </summary>
		private long lastRouteTraceNumber;

		/// <summary>
		/// Trace number that last triggered the periodic extension check; the check runs again only
		/// once five more trace numbers have passed.
		/// </summary>
		private long lastExtendedTraceNumber;

		/// <summary>
		/// Incremented atomically by NextTraceNumber, so the first trace is number 1.
		/// </summary>
		private long traceCounter;

		/// <summary>
		/// Set by Stop; it only blocks scheduling the next trace, and replies to traces already
		/// sent are still processed.
		/// </summary>
		private bool stopped;

		/// <summary>
		/// In-flight traces keyed by trace number. StartTrace adds an entry before its probes are
		/// sent; ProcessResult removes it on completion or on an ignore result.
		/// </summary>
		private ConcurrentDictionary<long, RegistryManager> pendingTraces = new ConcurrentDictionary<long, RegistryManager>();

		/// <summary>
		/// Makes the very first trace carry the break flag; CreateTrace clears it under the target
		/// data lock.
		/// </summary>
		private bool isFirstTrace = true;

		/// <summary>
		/// Completed routes ordered oldest to newest, trimmed to 100 by AddPopularRoute; every
		/// access locks the list itself.
		/// </summary>
		public List<TextFileSerializer> PopularRoutes
		{
			get;
			set;
		} = new List<TextFileSerializer>(100);
		
		/// <summary>
		/// Spacing between traces; it also sets the next schedule time and the three-interval pause
		/// threshold in CreateSchedule.
		/// </summary>
		public TimeSpan TraceInterval
		{
			get;
			set;
		}
		
		/// <summary>
		/// Only stores its dependencies; no trace starts until a schedule from CreateSchedule
		/// reaches StartTrace.
		/// </summary>
		public MenuItemSettings(DatabaseEventArgs database, Hosts hosts, ConfigType scheduler, string collectorId, TimeSpan traceInterval, Func<CollectorSettings> settingsProvider, CancellationToken cancellationToken)
		{
			this.targetData = database;
			this.scheduler = scheduler;
			this.collectorId = collectorId;
			this.settingsProvider = settingsProvider;
			this.hosts = hosts;
			this.TraceInterval = traceInterval;
		}
		
		public event Action<Exception> ErrorOccurred;
		
		public event EventHandler<SolutionSite> TraceCompleted;
		
		/// <summary>
		/// Interlocked keeps trace numbers unique even if two StartTrace calls overlap.
		/// </summary>
		private long NextTraceNumber()
		{
			return Interlocked.Increment(ref this.traceCounter);
		}
		
		public void Stop()
		{
			this.stopped = true;
		}
		
		/// <summary>
		/// Requires a UTC start time and throws for any other Kind. The break flag is set for the
		/// first trace of this instance or when the caller asks for one.
		/// </summary>
		private SolutionSite CreateTrace(long traceNumber, TextFileSerializer route, DateTime startTime, TimeSpan interval, bool isBreak)
		{
			if (startTime.Kind != DateTimeKind.Utc)
			{
				throw new Exception(string.Format(ContextTree.ReplaceRegistry(60482), startTime.Kind));
			}
			SolutionSite solutionSite = new SolutionSite(traceNumber, this.isFirstTrace || isBreak, startTime, interval, route);
			this.isFirstTrace = false;
			return solutionSite;
		}
		
		/// <summary>
		/// Scheduler callback for one trace. scheduledTime is when it was meant to run, and
		/// interHopDelay is used only when the settings comparison below selects it. Any exception
		/// goes to ErrorOccurred.
		/// </summary>
		public void StartTrace(TimeSpan interHopDelay, bool forceBreak, DateTime scheduledTime)
		{
			try
			{
				CollectorSettings settings = this.settingsProvider();
				bool lateStart = false;
				// When the comparison of this lateness against ten seconds holds, the trace is
				// started with the break flag.
				TimeSpan lateness = PathTable.ReplaceRegistry(DateTime.UtcNow, scheduledTime);
				if (XmlFile.ReplaceRegistry(lateness, TimeSpan.FromSeconds(10.0)))
				{
					lateStart = true;
				}
				DateTime startTime = DateTime.UtcNow;
				long traceNumber = this.NextTraceNumber();
				PacketInformation[] probes;
				SolutionSite trace;
				TextFileSerializer route;
				TextFileSerializer previousRoute = null;
				int hopCount = 0;
				bool reachesMaxHops = false;
				// Same lock as ProcessResult, so the hop count and base route are read from a
				// consistent view of samples and pending traces.
				lock (this.targetData)
				{
					TextFileSerializer lastRoute = null;
					// The hop count comes first from a pending trace whose get_ExitOptions holds:
					// its target hop plus one, so a target at hop 7 gives 8 probes (slot 0 plus
					// hops 1 to 7).
					foreach (KeyValuePair<long, RegistryManager> pending in this.pendingTraces)
					{
						if (pending.Value.get_ExitOptions())
						{
							hopCount = pending.Value.TargetPositioningHop + 1;
							break;
						}
					}
					if (hopCount == 0)
					{
						// Otherwise the newest complete sample, scanned from the end, gives its
						// last hop number plus one.
						for (int i = this.targetData.SampleSets.get_Count() - 1; i >= 0; i--)
						{
							SolutionSite sample = ((XmlFileDictionary<DateTime, SolutionSite>)this.targetData.SampleSets).get_ToggleEmulator()[i];
							TextFileSerializer sampleRoute = sample.get_ReplaceRegistry();
							if (sampleRoute.IsComplete)
							{
								lastRoute = sampleRoute;
								hopCount = lastRoute.Hosts.LastHopNumber + 1;
								break;
							}
						}
						if (hopCount == 0)
						{
							// With no usable history, the maximum of RegistryManager.addressHandle
							// plus one probes is sent.
							hopCount = RegistryManager.addressHandle + 1;
						}
					}
					// The count is capped at the maximum, and reachesMaxHops records whether that
					// cap was reached.
					hopCount = Math.Min(hopCount, RegistryManager.addressHandle + 1);
					reachesMaxHops = hopCount == RegistryManager.addressHandle + 1;
					// With no complete route, the newest sample's route, complete or not, is used
					// as the starting route.
					if (lastRoute == null && this.targetData.SampleSets.get_Count() > 0)
					{
						IList<SolutionSite> samples = ((XmlFileDictionary<DateTime, SolutionSite>)this.targetData.SampleSets).get_ToggleEmulator();
						SolutionSite lastSample = samples[this.targetData.SampleSets.get_Count() - 1];
						lastRoute = lastSample.get_ReplaceRegistry();
					}
					// A new trace's route is built from the previous route when there is one,
					// otherwise it starts empty.
					if (lastRoute != null)
					{
						previousRoute = lastRoute;
						route = TextFileSerializer.ReplaceRegistry(previousRoute);
					}
					else
					{
						route = new TextFileSerializer();
					}
					// The array length fixes the number of hops probed; it is filled after the
					// lock is released.
					probes = ClientInvoker.ReplaceRegistry(hopCount);
					trace = this.CreateTrace(traceNumber, route, startTime, this.TraceInterval, forceBreak || lateStart);
				}
				if (this.TraceStarted != null)
				{
					StubSerializer traceInfo = new StubSerializer();
					traceInfo.TraceNum = trace.TraceNumber;
					traceInfo.TraceDatime = trace.TraceDatime;
					traceInfo.TraceInterval = trace.TraceInterval;
					this.TraceStarted.Invoke(traceInfo);
				}
				// Registered before the probes are handed to the scheduler, so an early reply
				// finds its pending trace.
				this.pendingTraces.TryAdd(traceNumber, new RegistryManager(trace, previousRoute, (ushort)probes.Length, reachesMaxHops));
				TimeSpan delay;
				// When StreamContext.ReplaceRegistry holds for the settings delay against zero,
				// the caller's delay is used instead.
				if (StreamContext.ReplaceRegistry(settings.InterHopDelay, TimeSpan.Zero))
				{
					delay = interHopDelay;
				}
				else
				{
					delay = settings.InterHopDelay;
				}
				// The array index is the hop number, so hops 0 through hopCount - 1 are probed.
				for (ushort hop = 0; hop < probes.Length; hop++)
				{
					PacketInformation probe = new PacketInformation(this.collectorId, traceNumber, this.hosts.TargetHost.IPAddress, settings.PingTypeID, hop, settings.PacketSize, settings.Timeout, delay, settings.TosDSCPHeaderByte, settings.GetCargoValue(), settings.AllowPacketFragmentation);
					probe.GeneratorSettings = settings.PacketGenSettings;
					probes[hop] = probe;
				}
				// Slot 0 is the target probe; ProcessResult stores its reply in Results[0] and
				// TargetProbeResult, not as a route hop.
				probes[0].MakeTargetProbe();
				this.scheduler.ReplaceRegistry(probes);
				// The next trace is timed one interval after CreateSchedule's When and starts from
				// this trace's hop count.
				if (this.Status != CollectorStatus.Paused && !this.stopped)
				{
					WindowSet nextTrace = this.CreateSchedule(false);
					nextTrace.MostRecentHopCount = hopCount;
					nextTrace.When = nextTrace.When + this.TraceInterval.Ticks;
					this.scheduler.ReplaceRegistry(nextTrace);
				}
			}
			catch (Exception ex)
			{
				this.ErrorOccurred(ex);
			}
		}
		
		/// <summary>
		/// Builds a schedule entry whose callback is StartTrace. ForcePausedTreshold is now plus
		/// three intervals, so a 60 second interval gives 180 seconds.
		/// </summary>
		public WindowSet CreateSchedule(bool isStartTrace)
		{
			return new WindowSet
			{
				IsStartTrace = isStartTrace,
				Callback = new RegistryCollection(this.StartTrace),
				CollectorID = this.collectorId,
				TraceInterval = this.TraceInterval,
				MostRecentHopCount = RegistryManager.addressHandle,
				When = DomainEditor.ReplaceRegistry(),
				ForcePausedTreshold = ClientTable.ReplaceRegistry(DateTime.UtcNow, TimeSpan.FromMilliseconds(this.TraceInterval.TotalMilliseconds * 3.0))
			};
		}
		
		/// <summary>
		/// Walks hops 1 to lastHop - 1, stopping at the end of Results. Each hop is handled only if
		/// it has a result whose latency passes ToolboxQueue.ExitOptions and its latency is missing
		/// or fails RebuildDatabase. Such a hop gets an empty host if it has none, takes the stored
		/// latency, and is queued for reporting. The list is created only when a first hop is
		/// queued.
		/// </summary>
		private void FillHopLatencies(RegistryManager pending, ushort lastHop, ref List<MenuItemSettings.PendingHop> pendingHops)
		{
			ushort hop = 1;
			while (hop < lastHop && hop < pending.Results.Length)
			{
				if (pending.Results[hop] != null && ToolboxQueue.ExitOptions(pending.Results[hop].avj))
				{
					DomainLayout latencies = pending.get_ReplaceRegistry();
					if (!latencies.ContainsKey(hop) || ToolboxQueue.RebuildDatabase(latencies[hop]))
					{
						TextFileSerializer route = pending.get_ReplaceRegistry();
						if (!route.Hosts.HasHostAtHop(hop))
						{
							TextFileSerializer currentRoute = pending.get_ReplaceRegistry();
							currentRoute.Hosts.Set(hop, this.hosts.EmptyHost);
							pending.ReplaceRegistry();
						}
						DomainLayout currentLatencies = pending.get_ReplaceRegistry();
						currentLatencies[hop] = pending.Results[hop].avj;
						if (pendingHops == null)
						{
							pendingHops = new List<MenuItemSettings.PendingHop>();
						}
						MenuItemSettings.PendingHop pendingHop = new MenuItemSettings.PendingHop();
						pendingHop.Hop = hop;
						pendingHop.Route = pending;
						pendingHops.Add(pendingHop);
					}
				}
				hop += 1;
			}
		}
		
		/// <summary>
		/// Handles one probe reply; the returns inside the lock stop all reporting for that reply.
		/// Errors go to ErrorOccurred.
		/// </summary>
		public void ProcessResult(PacketInformation result)
		{
			try
			{
				List<MenuItemSettings.PendingHop> pendingHops = null;
				ushort reportHop = result.Hop;
				bool reportResult = true;
				SolutionSite completedTrace = null;
				RegistryManager pending = null;
				lock (this.targetData)
				{
					// Replies for unknown or already finished trace numbers are dropped.
					if (!this.pendingTraces.TryGetValue(result.TraceNumber, out pending))
					{
						return;
					}
					// An ignore result discards the whole pending trace, not only this hop.
					if (result.IsIgnore)
					{
						this.pendingTraces.TryRemove(pending.Trace.TraceNumber, out pending);
						return;
					}
					// A trace joins SampleSets on its first handled reply, so traces that never
					// get a reply are not stored.
					if (!pending.AddedToEntities)
					{
						this.targetData.SampleSets.ToggleEmulator(pending.Trace);
						pending.AddedToEntities = true;
					}
					// Once set by any reply this flag stays set and later blocks route extension.
					pending.PacketsWereRefused = pending.PacketsWereRefused | result.IsNotParticipating;
					// The raw reply is kept: the target probe goes to slot 0, hop probes to their
					// own slot, and a hop beyond Results ends processing.
					if (result.IsTargetProbe)
					{
						RegistryManager.ControlStack probeResult = new RegistryManager.ControlStack();
						probeResult.addressHandle = result.ReplyAddress;
						probeResult.avj = result.Latency;
						pending.Results[0] = probeResult;
					}
					else if (pending.Results.Length > result.Hop)
					{
						RegistryManager.ControlStack hopResult = new RegistryManager.ControlStack();
						hopResult.addressHandle = result.ReplyAddress;
						hopResult.avj = result.Latency;
						pending.Results[result.Hop] = hopResult;
					}
					else
					{
						return;
					}
					// For the target probe, the latency is kept only when the target IP replied,
					// otherwise ToolboxQueue.awf. It is written and reported at the target hop
					// only once get_ExitOptions holds.
					if (result.IsTargetProbe)
					{
						if (result.IsTargetIP)
						{
							pending.TargetProbeResult = result.Latency;
						}
						else
						{
							pending.TargetProbeResult = ToolboxQueue.awf;
						}
						if (pending.get_ExitOptions())
						{
							DomainLayout latencies = pending.get_ReplaceRegistry();
							latencies[pending.TargetPositioningHop] = pending.TargetProbeResult;
							reportHop = pending.TargetPositioningHop;
						}
						else
						{
							reportResult = false;
						}
					}
					else if (result.IsTimeoutOrNotParticipating)
					{
						ushort probedHops = pending.get_ReplaceRegistry();
						if (result.Hop <= probedHops)
						{
							TextFileSerializer route = pending.get_ReplaceRegistry();
							if (!route.Hosts.HasHostAtHop(result.Hop))
							{
								TextFileSerializer currentRoute = pending.get_ReplaceRegistry();
								currentRoute.Hosts.Set(result.Hop, this.hosts.EmptyHost);
								pending.ReplaceRegistry();
							}
							DomainLayout latencies = pending.get_ReplaceRegistry();
							latencies[result.Hop] = result.Latency;
						}
						else
						{
							reportResult = false;
						}
					}
					else
					{
						ushort probedHops = pending.get_ReplaceRegistry();
						// A reply from the last probed hop makes the earlier hops' stored results
						// fill any latencies they still lack.
						if (result.Hop == probedHops)
						{
							ushort lastHop = pending.get_ReplaceRegistry();
							this.FillHopLatencies(pending, lastHop, ref pendingHops);
						}
						if (result.IsTargetIP)
						{
							// A target reply is ignored if the target address already answered at
							// a lower hop. For example, an earlier answer at hop 6 suppresses one
							// at hop 8.
							for (int i = 1; i < pending.Results.Length; i++)
							{
								if (pending.Results[i] != null && pending.Results[i].addressHandle.Equals(result.TargetAddress) && i < result.Hop)
								{
									reportResult = false;
									break;
								}
							}
							// A target answer at or before the current target hop moves the target
							// there. The target host is put at that hop, removed from other hops,
							// and the route is cut at it. During route discovery, probes after it
							// are stopped.
							if (reportResult && result.Hop <= pending.TargetPositioningHop)
							{
								pending.TargetPositioningHop = result.Hop;
								SolutionSite trace = pending.Trace;
								trace.TargetPositionerResponded = true;
								TextFileSerializer route = pending.get_ReplaceRegistry();
								route.Hosts[result.Hop] = this.hosts.TargetHost;
								TextFileSerializer targetRoute = pending.get_ReplaceRegistry();
								targetRoute.Hosts.RemoveHostsNotAtHop(this.hosts.TargetHost, result.Hop);
								TextFileSerializer shortenedRoute = pending.get_ReplaceRegistry();
								shortenedRoute.Hosts.ShortenToHop(result.Hop);
								if (pending.DoingRouteDiscovery)
								{
									this.StopProbesAfterTarget(pending);
								}
								pending.ReplaceRegistry();
								// The hop is reported with the target probe's latency only when
								// get_OrderXmlFile holds.
								if (!pending.get_OrderXmlFile())
								{
									reportResult = false;
								}
								else
								{
									DomainLayout latencies = pending.get_ReplaceRegistry();
									latencies[result.Hop] = pending.TargetProbeResult;
								}
							}
							else
							{
								reportResult = false;
							}
						}
						else
						{
							bool recorded = false;
							// A reply from the host already at this hop only records the latency.
							TextFileSerializer route = pending.get_ReplaceRegistry();
							if (route.Hosts.HasHostAtHop(result.Hop))
							{
								ViewToken knownHost = route.Hosts[result.Hop];
								if (knownHost.eym(result.ReplyAddress))
								{
									DomainLayout latencies = pending.get_ReplaceRegistry();
									latencies[result.Hop] = result.Latency;
									recorded = true;
								}
							}
							if (!recorded)
							{
								// Otherwise a copy of the route with the reply host at this hop is
								// matched against popular routes. A better known route replaces
								// the trace's route if it already has this host at this hop.
								RouteHosts candidateHosts = route.Hosts.Copy();
								ViewToken candidateHost = new ViewToken(string.Empty, result.ReplyAddress, ContextCollection.addressHandle);
								candidateHost.HostID = 1;
								candidateHosts[result.Hop] = candidateHost;
								TextFileSerializer popularRoute = this.FindPopularRoute(candidateHosts);
								if (popularRoute != null)
								{
									SolutionSite trace = pending.Trace;
									trace.set_ReplaceRegistry(TextFileSerializer.ReplaceRegistry(popularRoute));
									pending.ReplaceRegistry();
									TextFileSerializer updatedRoute = pending.get_ReplaceRegistry();
									ViewToken existingHost;
									if (updatedRoute.Hosts.TryGetHost(result.Hop, out existingHost) && existingHost.eym(result.ReplyAddress))
									{
										DomainLayout latencies = pending.get_ReplaceRegistry();
										latencies[result.Hop] = result.Latency;
										recorded = true;
									}
								}
								if (!recorded)
								{
									// As a last resort the reply host is fetched or added through
									// the hosts registry, placed at this hop and removed from any
									// other hop.
									List<ViewToken> previousHosts = pending.exx(result.ReplyAddress);
									ViewToken replyHost = this.hosts.GetOrAddHost(string.Empty, result.ReplyAddress, string.Empty, previousHosts);
									TextFileSerializer currentRoute = pending.get_ReplaceRegistry();
									currentRoute.Hosts[result.Hop] = replyHost;
									TextFileSerializer cleanedRoute = pending.get_ReplaceRegistry();
									cleanedRoute.Hosts.RemoveHostsNotAtHop(replyHost, result.Hop);
									DomainLayout latencies = pending.get_ReplaceRegistry();
									latencies[result.Hop] = result.Latency;
									pending.ReplaceRegistry();
								}
							}
						}
					}
					this.ShareResultWithOtherTraces(pending, result);
					// When get_JoinNode holds, the trace is either extended with more hops or
					// finished below.
					if (pending.get_JoinNode())
					{
						bool extendTrace = false;
						// Extension is wanted when the target is not positioned, the route flag is
						// false and the route does not end at the target host, which is compared
						// by reference.
						if (!pending.get_ExitOptions())
						{
							bool routeFlag = pending.get_ReplaceRegistry();
							if (!routeFlag)
							{
								TextFileSerializer route = pending.get_ReplaceRegistry();
								if ((object)route.Hosts.LastHost != this.hosts.TargetHost)
								{
									extendTrace = true;
								}
							}
						}
						if (!extendTrace)
						{
							// Only when ToolboxQueue.ExitOptions fails for the target probe result
							// and the target is unpositioned. A missing MatchingRoute counts as a
							// changed route, and a match among the popular routes cancels the
							// change.
							if (!ToolboxQueue.ExitOptions(pending.TargetProbeResult) && !pending.get_ExitOptions())
							{
								TextFileSerializer matchingRoute = pending.MatchingRoute;
								bool? sameAsMatchingRoute;
								if (matchingRoute == null)
								{
									sameAsMatchingRoute = null;
								}
								else
								{
									TextFileSerializer route = pending.get_ReplaceRegistry();
									sameAsMatchingRoute = new bool?(matchingRoute.Hosts.HasSameHosts(route.Hosts));
								}
								bool routeChanged = !sameAsMatchingRoute.GetValueOrDefault();
								if (routeChanged)
								{
									TextFileSerializer route = pending.get_ReplaceRegistry();
									if (this.FindPopularRoute(route.Hosts) != null)
									{
										routeChanged = false;
									}
								}
								bool routeFlag = routeChanged && pending.get_ReplaceRegistry();
								if (routeChanged && !routeFlag)
								{
									extendTrace = true;
								}
								else if (pending.Trace.TraceNumber - this.lastExtendedTraceNumber >= 5L)
								{
									List<SolutionSite> previousTraces = this.GetPreviousTraces(pending.Trace.TraceNumber, 4);
									if (previousTraces.Count >= 4 && previousTraces.All(delegate(SolutionSite previous)
									{
										TextFileSerializer previousRoute = previous.get_ReplaceRegistry();
										TextFileSerializer pendingRoute = pending.get_ReplaceRegistry();
										return previousRoute.Hosts.HasSameHosts(pendingRoute.Hosts) && !previous.TargetPositionerResponded;
									}))
									{
										bool pendingFlag = pending.get_ReplaceRegistry();
										if (!pendingFlag)
										{
											this.lastExtendedTraceNumber = pending.Trace.TraceNumber;
											extendTrace = true;
										}
									}
								}
							}
						}
						if (pending.PacketsWereRefused)
						{
							extendTrace = false;
						}
						// Extension stops at the maximum hop count. It drops a trailing target
						// host and probes up to five further hops. For example, 20 results with a
						// maximum of 22 gives min(5, 3) = 3 new hops, numbered 20 to 22.
						if (extendTrace && pending.Results.Length < RegistryManager.addressHandle)
						{
							TextFileSerializer route = pending.get_ReplaceRegistry();
							if ((object)route.Hosts.LastHost == this.hosts.TargetHost)
							{
								TextFileSerializer currentRoute = pending.get_ReplaceRegistry();
								currentRoute.Hosts.Remove(currentRoute.Hosts.LastHopNumber);
							}
							int extraHops = Math.Min(5, RegistryManager.addressHandle - pending.Results.Length + 1);
							PacketInformation[] probes = ClientInvoker.ReplaceRegistry(extraHops);
							CollectorSettings settings = this.settingsProvider();
							for (ushort i = 0; i < extraHops; i++)
							{
								ushort hop = (ushort)(pending.Results.Length + i);
								// Extension probes always use the settings delay, without
								// StartTrace's fallback to a caller delay.
								PacketInformation probe = new PacketInformation(this.collectorId, result.TraceNumber, this.hosts.TargetHost.IPAddress, settings.PingTypeID, hop, settings.PacketSize, settings.Timeout, settings.InterHopDelay, settings.TosDSCPHeaderByte, settings.GetCargoValue(), settings.AllowPacketFragmentation);
								probe.GeneratorSettings = settings.PacketGenSettings;
								probes[i] = probe;
							}
							pending.ReplaceRegistry(extraHops);
							this.scheduler.ReplaceRegistry(probes);
						}
						else
						{
							// An unpositioned target is placed on the route's last hop if it is
							// already there, otherwise one hop past the last host. It gets the
							// target probe's latency, and that hop is reported.
							if (!pending.get_ExitOptions())
							{
								SolutionSite trace = pending.Trace;
								trace.TargetPositionerResponded = false;
								TextFileSerializer route = pending.get_ReplaceRegistry();
								ushort targetHop;
								if ((object)route.Hosts.LastHost == this.hosts.TargetHost)
								{
									targetHop = route.Hosts.LastHopNumber;
								}
								else
								{
									targetHop = (ushort)(route.Hosts.LastHopNumber + 1);
									TextFileSerializer currentRoute = pending.get_ReplaceRegistry();
									currentRoute.Hosts.Set(targetHop, this.hosts.TargetHost);
									pending.ReplaceRegistry();
								}
								DomainLayout latencies = pending.get_ReplaceRegistry();
								latencies[targetHop] = pending.TargetProbeResult;
								pending.TargetPositioningHop = targetHop;
								reportHop = targetHop;
								reportResult = true;
							}
							// Finishing order: fix duplicate host ordering, fill latencies up to
							// the target hop, swap in a better popular route, then store through
							// Routes.ReplaceRegistry. The trace keeps the route that call returns,
							// is marked complete and leaves pendingTraces.
							TextFileSerializer finalRoute = pending.get_ReplaceRegistry();
							finalRoute.Hosts.FixDuplicateOrdering();
							this.FillHopLatencies(pending, pending.TargetPositioningHop, ref pendingHops);
							TextFileSerializer checkedRoute = pending.get_ReplaceRegistry();
							TextFileSerializer popularRoute = this.FindPopularRoute(checkedRoute.Hosts);
							if (popularRoute != null)
							{
								SolutionSite trace = pending.Trace;
								trace.set_ReplaceRegistry(TextFileSerializer.ReplaceRegistry(popularRoute));
								pending.ReplaceRegistry();
							}
							PathInfo routes = this.targetData.Routes;
							TextFileSerializer completedRoute = pending.get_ReplaceRegistry();
							bool isNewRoute;
							TextFileSerializer storedRoute = routes.ReplaceRegistry(completedRoute, out isNewRoute);
							SolutionSite pendingTrace = pending.Trace;
							pendingTrace.set_ReplaceRegistry(storedRoute);
							pendingTrace.IsComplete = true;
							RegistryManager removed;
							this.pendingTraces.TryRemove(result.TraceNumber, out removed);
							completedTrace = pending.Trace;
						}
					}
				}
				// Reports and events run after the lock is released, so handlers never hold the
				// target data lock.
				if (pendingHops != null)
				{
					pendingHops.ForEach(pendingHop => this.ReportHop(pendingHop.Route.Trace, pendingHop.Hop));
				}
				// The route the trace ended with is recorded as popular before TraceCompleted is
				// raised.
				if (completedTrace != null)
				{
					TextFileSerializer completedRoute = completedTrace.get_ReplaceRegistry();
					this.AddPopularRoute(completedRoute);
					if (this.TraceCompleted != null)
					{
						this.TraceCompleted(this, completedTrace);
					}
				}
				if (reportResult)
				{
					this.ReportHop(pending.Trace, reportHop);
				}
			}
			catch (Exception ex)
			{
				this.ErrorOccurred(ex);
			}
		}
		
		/// <summary>
		/// Passes the collector, trace number and target hop to the scheduler, then passes the same
		/// hop to pending.JoinNode.
		/// </summary>
		private void StopProbesAfterTarget(RegistryManager pending)
		{
			ushort targetPositioningHop = pending.TargetPositioningHop;
			this.scheduler.ReplaceRegistry(this.collectorId, pending.Trace.TraceNumber, targetPositioningHop);
			pending.JoinNode(targetPositioningHop);
		}
		
		/// <summary>
		/// Returns the matching popular route with the most responsive hosts, and only if it has
		/// strictly more than routeHosts; ties keep the earlier list entry. For example, with 5
		/// responsive hosts and matches having 6 and 8, the 8 is returned. Returns null when no
		/// match is better.
		/// </summary>
		private TextFileSerializer FindPopularRoute(RouteHosts routeHosts)
		{
			lock (this.PopularRoutes)
			{
				TextFileSerializer bestRoute = null;
				int responsiveHosts = routeHosts.ResponsiveHosts;
				foreach (TextFileSerializer candidate in this.PopularRoutes)
				{
					if (candidate.Hosts.Matches(routeHosts))
					{
						int candidateResponsiveHosts = candidate.Hosts.ResponsiveHosts;
						if (candidateResponsiveHosts > responsiveHosts)
						{
							bestRoute = candidate;
							responsiveHosts = candidateResponsiveHosts;
						}
					}
				}
				return bestRoute;
			}
		}
		
		/// <summary>
		/// Keeps a most-recently-used list compared with ==. A route already newest is left alone;
		/// otherwise an earlier copy is removed, the route is appended, and the oldest entries are
		/// trimmed down to 100.
		/// </summary>
		private void AddPopularRoute(TextFileSerializer route)
		{
			lock (this.PopularRoutes)
			{
				if (this.PopularRoutes.Count > 0)
				{
					if (this.PopularRoutes[this.PopularRoutes.Count - 1] == route)
					{
						return;
					}
				}
				for (int i = this.PopularRoutes.Count - 2; i >= 0; i--)
				{
					if (this.PopularRoutes[i] == route)
					{
						this.PopularRoutes.RemoveAt(i);
						break;
					}
				}
				this.PopularRoutes.Add(route);
				while (this.PopularRoutes.Count > 100)
				{
					this.PopularRoutes.RemoveAt(0);
				}
			}
		}
		
		/// <summary>
		/// Collects up to count traces numbered below traceNumber. Pending traces come first,
		/// newest first, then samples are scanned from the end, each added only if older than the
		/// last one added.
		/// </summary>
		private List<SolutionSite> GetPreviousTraces(long traceNumber, int count)
		{
			IEnumerable<KeyValuePair<long, RegistryManager>> source = from pair in this.pendingTraces
			where pair.Key < traceNumber
			select pair;
			List<SolutionSite> list = source.OrderByDescending(pair => pair.Key).Take(count).Select(pair => pair.Value.Trace).ToList<SolutionSite>();
			for (int i = ((XmlFileDictionary<DateTime, SolutionSite>)this.targetData.SampleSets).get_ToggleEmulator().Count - 1; i >= 0; i--)
			{
				if (list.Count >= count)
				{
					break;
				}
				SolutionSite solutionSite = ((XmlFileDictionary<DateTime, SolutionSite>)this.targetData.SampleSets).get_ToggleEmulator()[i];
				if (solutionSite.TraceNumber < traceNumber)
				{
					SolutionSite lastAdded = list.LastOrDefault<SolutionSite>();
					if (lastAdded == null || solutionSite.TraceNumber < lastAdded.TraceNumber)
					{
						list.Add(solutionSite);
					}
				}
			}
			return list;
		}
		
		/// <summary>
		/// Copies a non-target hop reply into other pending traces that have that hop slot but no
		/// result of their own there.
		/// </summary>
		private void ShareResultWithOtherTraces(RegistryManager source, PacketInformation result)
		{
			if (!result.IsTargetIP)
			{
				if (!result.IsTargetProbe)
				{
					foreach (RegistryManager other in this.pendingTraces.Values)
					{
						if (other == source)
						{
							continue;
						}
						if (other.Results.Length <= result.Hop)
						{
							continue;
						}
						if (other.Results[result.Hop] != null)
						{
							continue;
						}
						// For a timeout, another trace with no host at that hop gets an empty host
						// only if it probed past that hop, and the timeout goes no further.
						if (result.IsTimeoutOrNotParticipating)
						{
							TextFileSerializer otherRoute = other.get_ReplaceRegistry();
							if (!otherRoute.Hosts.HasHostAtHop(result.Hop))
							{
								ushort probedHops = other.get_ReplaceRegistry();
								if (probedHops > result.Hop)
								{
									TextFileSerializer currentRoute = other.get_ReplaceRegistry();
									currentRoute.Hosts[result.Hop] = this.hosts.EmptyHost;
									other.ReplaceRegistry();
								}
								continue;
							}
						}
						// Another trace counts as inconsistent when it already has a host at a
						// timed-out hop, or when both routes hold different hosts at some hop and
						// both addresses pass DeviceConverter.JoinNode.
						bool consistent = true;
						TextFileSerializer route = other.get_ReplaceRegistry();
						foreach (KeyValuePair<ushort, ViewToken> hostAtHop in route.Hosts)
						{
							if (hostAtHop.Key == result.Hop && result.IsTimeoutOrNotParticipating)
							{
								consistent = false;
								break;
							}
							TextFileSerializer sourceRoute = source.get_ReplaceRegistry();
							ViewToken sourceHost;
							if (sourceRoute.Hosts.TryGetHost(hostAtHop.Key, out sourceHost) && (object)sourceHost != hostAtHop.Value && DeviceConverter.JoinNode(sourceHost.IPAddress) && DeviceConverter.JoinNode(hostAtHop.Value.IPAddress))
							{
								consistent = false;
								break;
							}
						}
						if (consistent)
						{
							TextFileSerializer currentRoute = other.get_ReplaceRegistry();
							if (currentRoute.Hosts.HasHostAtHop(result.Hop))
							{
								ViewToken knownHost = currentRoute.Hosts[result.Hop];
								if (knownHost != null && knownHost.eym(result.ReplyAddress))
								{
									continue;
								}
							}
							List<ViewToken> previousHosts = other.exx(result.ReplyAddress);
							ViewToken replyHost = this.hosts.GetOrAddHost(string.Empty, result.ReplyAddress, string.Empty, previousHosts);
							TextFileSerializer updatedRoute = other.get_ReplaceRegistry();
							updatedRoute.Hosts[result.Hop] = replyHost;
							other.ReplaceRegistry();
							TextFileSerializer cleanedRoute = other.get_ReplaceRegistry();
							cleanedRoute.Hosts.RemoveHostsNotAtHop(replyHost, result.Hop);
							other.ReplaceRegistry();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Does nothing without a subscriber or without a host at the hop. Route host IDs are
		/// attached only for a trace newer than the last one that sent them, and only if they
		/// differ from those last sent.
		/// </summary>
		private void ReportHop(SolutionSite trace, ushort hop)
		{
			if (this.HopResultReady == null)
			{
				return;
			}
			TextFileSerializer route = trace.get_ReplaceRegistry();
			if (!route.Hosts.HasHostAtHop(hop))
			{
				return;
			}
			ViewToken viewToken = route.Hosts[hop];
			ControlLayout controlLayout = new ControlLayout(this.collectorId, viewToken.HostID, trace.TraceDatime);
			controlLayout.TraceNumber = trace.TraceNumber;
			controlLayout.HopNumber = hop;
			controlLayout.TraceInterval = trace.TraceInterval;
			controlLayout.TraceComplete = trace.IsComplete;
			controlLayout.Latency = trace.HostLatencies[hop];
			int[] hostIds = route.Hosts.GetHostIDs();
			if (trace.TraceNumber > this.lastRouteTraceNumber && this.RouteChanged(hostIds))
			{
				controlLayout.RouteHosts = hostIds;
				this.lastRouteHostIds = controlLayout.RouteHosts;
				this.lastRouteTraceNumber = trace.TraceNumber;
			}
			this.HopResultReady.Invoke(controlLayout);
		}
		
		/// <summary>
		/// True when nothing was sent yet, the lengths differ or any ID differs in order. For
		/// example, [3,5,9] against the same array gives false, and [3,5] against it gives true.
		/// </summary>
		private bool RouteChanged(int[] hostIds)
		{
			if (this.lastRouteHostIds != null && this.lastRouteHostIds.Length == hostIds.Length)
			{
				for (int i = 0; i < this.lastRouteHostIds.Length; i++)
				{
					if (this.lastRouteHostIds[i] != hostIds[i])
					{
						return true;
					}
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Pairs a pending trace with a hop, so hop reports can be raised after the target data
		/// lock is released.
		/// </summary>
		private sealed class PendingHop
		{
			public ushort Hop;

			public RegistryManager Route;
		}
	}
}
