/*
 * Runs repeated network traces toward one target host. Each run picks how many hops to probe from
 * open or stored traces, registers a context in activeTraces, hands one probe per hop to
 * probeQueue, and schedules the next run one TraceInterval later. Probe replies come back through
 * OrderAssistant(PacketInformation). Under a lock on traceStore, it fills in the trace's route and
 * per-hop latencies, applies the reply to the other open traces, and then either sends more hops
 * or stores the finished trace. Finished routes feed a list of up to 100 remembered routes, hop
 * results go to atl, and exceptions from both entry points go to the subscribed handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;

namespace IxdaRex {
  public sealed class GroupQueue {
    /// <summary>
    /// Multicast delegate for exceptions caught in both OrderAssistant entry points; it is changed
    /// only through the lock-free add/remove pair below.
    /// </summary>
    Action<Exception> errorHandler;
    /// <summary>
    /// Raised with the finished trace after its route has been stored and remembered.
    /// </summary>
    EventHandler<ClientDictionary> traceCompleted;
    public RegistryCollection atk;
    public ActivatorProvider atl;
    public CollectorStatus atm;
    /// <summary>
    /// Traces still waiting for replies, keyed by trace number. An entry is added before a trace's
    /// probes are queued and removed when the trace completes or an ignore packet arrives for it.
    /// </summary>
    ConcurrentDictionary<long, QueueContext> activeTraces = new ConcurrentDictionary<long, QueueContext>();
    Func<CollectorSettings> settingsProvider;
    TemplateDesigner traceStore;
    Seldevel.Model.Hosts knownHosts;
    ActivatorLayout probeQueue;
    string collectorId;
    public static int att;
    /// <summary>
    /// Host IDs last sent with a hop report; RouteChanged compares against these so that an
    /// unchanged route is not sent again.
    /// </summary>
    int[] lastRouteHostIds;
    /// <summary>
    /// Number of the newest trace whose route host IDs were sent; reports from traces not newer
    /// than this never attach host IDs.
    /// </summary>
    long lastRouteTraceNumber;
    /// <summary>
    /// Trace number of the last retrace caused by the four-trace check; that check waits until five
    /// traces have passed since it.
    /// </summary>
    long lastRetraceNumber;
    /// <summary>
    /// Incremented atomically, so the first trace number handed out is 1.
    /// </summary>
    long traceCounter;
    /// <summary>
    /// Makes the first trace this instance creates a start trace; CreateTrace clears it.
    /// </summary>
    bool isFirstTrace = true;
    /// <summary>
    /// Set by eub; once true, runs no longer schedule a follow-up run.
    /// </summary>
    bool stopping;

    /// <summary>
    /// Recently completed routes, newest last, capped at 100 by RememberRoute; every read and write
    /// locks on the list itself.
    /// </summary>
    public List<ResourceLayout> PopularRoutes { get; set; } = new List<ResourceLayout>(100);
    public TimeSpan TraceInterval { get; set; }

    /// <summary>
    /// Keeps the shared trace store, host table, probe queue, collector id and interval; settings
    /// are read fresh through f on each run and on each retrace.
    /// </summary>
    public GroupQueue(TemplateDesigner a, Seldevel.Model.Hosts b, ActivatorLayout c, string d, TimeSpan e, Func<CollectorSettings> f, CancellationToken h) {
      this.traceStore = a;
      this.probeQueue = c;
      this.collectorId = d;
      this.settingsProvider = f;
      this.knownHosts = b;
      this.TraceInterval = e;
    }

    /// <summary>
    /// Adds the handler with a compare-and-swap loop. If another thread changed the field between
    /// the read and the swap, CompareExchange returns the newer value and the combine is retried on
    /// it, so concurrent subscriptions are not lost.
    /// </summary>
    public void add_OrderAssistant(Action<Exception> handler) {
      Action<Exception> current = errorHandler;
      Action<Exception> previous;
      do {
        previous = current;
        current = Interlocked.CompareExchange(ref errorHandler, (Action<Exception>)Delegate.Combine(previous, handler), previous);
      } while (current != previous);
    }

    /// <summary>
    /// Same retry loop using Delegate.Remove; removing a handler that is not subscribed leaves the
    /// list unchanged.
    /// </summary>
    public void remove_OrderAssistant(Action<Exception> handler) {
      Action<Exception> current = errorHandler;
      Action<Exception> previous;
      do {
        previous = current;
        current = Interlocked.CompareExchange(ref errorHandler, (Action<Exception>)Delegate.Remove(previous, handler), previous);
      } while (current != previous);
    }

    /// <summary>
    /// Same lock-free subscription pattern, for the trace-completed event.
    /// </summary>
    public void add_OrderAssistant(EventHandler<ClientDictionary> handler) {
      EventHandler<ClientDictionary> current = traceCompleted;
      EventHandler<ClientDictionary> previous;
      do {
        previous = current;
        current = Interlocked.CompareExchange(ref traceCompleted, (EventHandler<ClientDictionary>)Delegate.Combine(previous, handler), previous);
      } while (current != previous);
    }

    /// <summary>
    /// Same lock-free removal, for the trace-completed event.
    /// </summary>
    public void remove_OrderAssistant(EventHandler<ClientDictionary> handler) {
      EventHandler<ClientDictionary> current = traceCompleted;
      EventHandler<ClientDictionary> previous;
      do {
        previous = current;
        current = Interlocked.CompareExchange(ref traceCompleted, (EventHandler<ClientDictionary>)Delegate.Remove(previous, handler), previous);
      } while (current != previous);
    }

    /// <summary>
    /// Atomic, so concurrent runs never receive the same trace number.
    /// </summary>
    long NextTraceNumber() {
      return Interlocked.Increment(ref this.traceCounter);
    }

    /// <summary>
    /// Requests a stop: a run already in progress still sends its probes but schedules no
    /// follow-up.
    /// </summary>
    public void eub() {
      this.stopping = true;
    }

    /// <summary>
    /// Throws unless when is UTC, so every trace timestamp is in UTC. The trace is a start trace if
    /// it is the first one this instance creates or if forceStart is set. For example, two calls
    /// with forceStart false give a start trace and then a normal one.
    /// </summary>
    ClientDictionary CreateTrace(long traceNumber, ResourceLayout route, DateTime when, TimeSpan interval, bool forceStart = false) {
      if (when.Kind != DateTimeKind.Utc) {
        throw new Exception(string.Format(PluginSet.OrderAssistant(60016), when.Kind));
      }
      ClientDictionary trace = new ClientDictionary(traceNumber, this.isFirstTrace || forceStart, when, interval, route);
      isFirstTrace = false;
      return trace;
    }

    /// <summary>
    /// Runs one trace. Parameter a is the inter-hop delay used when the settings give none, b
    /// forces a start trace, and c is a reference time compared with now.
    /// </summary>
    public void OrderAssistant(TimeSpan a, bool b, DateTime c) {
      try {
        CollectorSettings settings = this.settingsProvider();
        bool forceStart = false;
        TimeSpan elapsed = DriveScope.OrderAssistant(DateTime.UtcNow, c);
        // When the QueueTree check of the gap between now and c against ten seconds passes, the
        // new trace is forced to be a start trace.
        if (QueueTree.OrderAssistant(elapsed, TimeSpan.FromSeconds(10))) {
          forceStart = true;
        }
        DateTime now = DateTime.UtcNow;
        PacketInformation[] probes;
        long traceNumber = NextTraceNumber();
        ClientDictionary trace;
        ResourceLayout startRoute;
        ResourceLayout previousRoute = null;
        int hopCount = 0;
        // The hop count and start route are chosen under the traceStore lock, the same lock the
        // reply handler holds, so stored traces and open contexts do not change while they are
        // read.
        lock (traceStore) {
          ResourceLayout lastRoute = null;
          // First choice: an open trace whose get_AllocateOutline is true; probing goes one hop
          // past its TargetPositioningHop.
          foreach (KeyValuePair<long, QueueContext> pending in activeTraces) {
            if (pending.Value.get_AllocateOutline()) {
              hopCount = pending.Value.TargetPositioningHop + 1;
              break;
            }
          }
          if (hopCount == 0) {
            // Otherwise the stored traces are scanned from newest to oldest for the latest
            // complete one, and probing goes one hop past its last hop; a last hop of 12, for
            // example, gives 13.
            for (int i = traceStore.SampleSets.get_Count() - 1; i >= 0; i--) {
              if (hopCount == 0) {
                if (traceStore.SampleSets.get_ListProject()[i].get_OrderAssistant().IsComplete) {
                  lastRoute = traceStore.SampleSets.get_ListProject()[i].get_OrderAssistant();
                  hopCount = lastRoute.Hosts.LastHopNumber + 1;
                  break;
                }
              }
            }
            if (hopCount == 0) {
              // With neither source available, the full limit of filterAvailable + 1 hops is used.
              hopCount = QueueContext.filterAvailable + 1;
            }
          }
          // Caps the count at filterAvailable + 1 whichever branch set it.
          hopCount = Math.Min(hopCount, QueueContext.filterAvailable + 1);
          // If no complete stored trace was found, including when an open trace set the hop count,
          // the newest stored trace, complete or not, still seeds the start route.
          if (lastRoute == null) {
            if (traceStore.SampleSets.get_Count() > 0) {
              lastRoute = traceStore.SampleSets.get_ListProject()[traceStore.SampleSets.get_Count() - 1].get_OrderAssistant();
            }
          }
          // The new trace starts from a route built from the previous one, which is also kept in
          // the context as previousRoute; with no stored trace the route starts empty.
          if (lastRoute != null) {
            previousRoute = lastRoute;
            startRoute = ResourceLayout.OrderAssistant(previousRoute);
          } else {
            startRoute = new ResourceLayout();
          }
          // The length of this array sets both the number of probes sent and the size given to the
          // context below.
          probes = DialogDesigner.OrderAssistant(hopCount);
          trace = CreateTrace(traceNumber, startRoute, now, TraceInterval, b || forceStart);
        }
        // The trace start is announced to atk before any probe is queued.
        if (this.atk != null) {
          ActionInvoker started = new ActionInvoker();
          started.TraceNum = trace.TraceNumber;
          started.TraceDatime = trace.TraceDatime;
          started.TraceInterval = trace.TraceInterval;
          this.atk.Invoke(started);
        }
        // The context is registered before probes are queued so that replies can find it by trace
        // number. TryAdd cannot collide because numbers come from the atomic counter.
        this.activeTraces.TryAdd(traceNumber, new QueueContext(trace, previousRoute, (ushort)probes.Length));
        TimeSpan interHopDelay;
        // When TreeNodeResolver's comparison of the configured delay with zero holds, the caller's
        // delay a is used instead.
        if (TreeNodeResolver.OrderAssistant(settings.InterHopDelay, TimeSpan.Zero)) {
          interHopDelay = a;
        } else {
          interHopDelay = settings.InterHopDelay;
        }
        for (ushort hop = 0; hop < probes.Length; hop++) {
          // Each probe's hop number is its array index, and all probes use the same settings
          // snapshot.
          PacketInformation probe = new PacketInformation(this.collectorId, traceNumber, this.knownHosts.TargetHost.IPAddress, settings.PingTypeID, hop, settings.PacketSize, settings.Timeout, interHopDelay, settings.TosDSCPHeaderByte, settings.GetCargoValue(), settings.AllowPacketFragmentation);
          probe.GeneratorSettings = settings.PacketGenSettings;
          probes[hop] = probe;
        }
        // Slot 0 becomes the target probe; its reply is kept in Results[0] and TargetProbeResult
        // rather than being treated as a hop.
        probes[0].MakeTargetProbe();
        this.probeQueue.OrderAssistant(probes);
        // Schedules the next run from a fresh request that carries this run's hop count and is
        // moved one interval later. A 60-second interval, for example, adds 600,000,000 ticks to
        // When.
        if (atm != CollectorStatus.Paused && !stopping) {
          ToolboxList next = OrderAssistant(false);
          next.MostRecentHopCount = hopCount;
          next.When = next.When + TraceInterval.Ticks;
          this.probeQueue.OrderAssistant(next);
        }
      } catch (Exception ex) {
        // Exceptions go to the subscribed handlers instead of propagating to the caller.
        errorHandler(ex);
      }
    }

    /// <summary>
    /// Builds a scheduling request whose callback is the run method above, so executing it starts a
    /// trace, and a marks it as a start trace. The hop count defaults to the maximum. The
    /// force-paused threshold is derived from now and three intervals, which is 180 seconds for a
    /// 60-second interval.
    /// </summary>
    public ToolboxList OrderAssistant(bool a) {
      ToolboxList b = new ToolboxList() {
        IsStartTrace = a,
        Callback = new DockingPaneSite(OrderAssistant),
        CollectorID = collectorId,
        TraceInterval = TraceInterval,
        MostRecentHopCount = QueueContext.filterAvailable,
        When = DirectoryQueue.OrderAssistant(),
        ForcePausedTreshold = Pciture.OrderAssistant(DateTime.UtcNow, TimeSpan.FromMilliseconds(TraceInterval.TotalMilliseconds * 3))
      };
      return b;
    }

    /// <summary>
    /// Walks hops from 1 up to, but not including, maxHop. For each reply latency that passes
    /// AssemblySettings.AllocateOutline, it copies the latency into the hop table, unless the table
    /// already holds a value that fails SearchDatabase. A hop without a host gets the empty host
    /// first. Each copied hop is appended to resolved, which is created on first use, so the caller
    /// can report it after leaving the lock. Slot 0 holds the target probe result and is skipped.
    /// </summary>
    void MarkResolvedHops(QueueContext context, ushort maxHop, ref List<PartitionSet> resolved) {
      for (ushort hop = 1; hop < maxHop && hop < context.Results.Length; hop++) {
        if (context.Results[hop] == null || !AssemblySettings.AllocateOutline(context.Results[hop].aul)) {
          continue;
        }
        BuilderQueue latencies = context.get_OrderAssistant();
        if (latencies.ContainsKey(hop)) {
          BuilderQueue existing = context.get_OrderAssistant();
          if (!AssemblySettings.SearchDatabase(existing[hop])) {
            continue;
          }
        }
        ResourceLayout route = context.get_OrderAssistant();
        if (!route.Hosts.HasHostAtHop(hop)) {
          ResourceLayout emptyRoute = context.get_OrderAssistant();
          emptyRoute.Hosts.Set(hop, this.knownHosts.EmptyHost);
          context.OrderAssistant();
        }
        BuilderQueue updated = context.get_OrderAssistant();
        updated[hop] = context.Results[hop].aul;
        if (resolved == null) {
          resolved = new List<PartitionSet>();
        }
        PartitionSet entry = new PartitionSet();
        entry.Hop = hop;
        entry.Context = context;
        resolved.Add(entry);
      }
    }

    /// <summary>
    /// Handles one probe reply. Under the traceStore lock it records the reply and updates the
    /// route and latencies, then spreads the reply to the other open traces. Once
    /// get_ProcessNetwork is true, it either sends up to five more hops or finalizes and stores the
    /// trace. Hop reports, route memory and the completion event run after the lock is released.
    /// </summary>
    public void OrderAssistant(PacketInformation a) {
      try {
        List<PartitionSet> resolvedHops = null;
        // By default the reply's own hop is reported; the branches below redirect this to the
        // target hop or suppress it.
        ushort reportHop = a.Hop;
        bool reportHopResult = true;
        ClientDictionary completedTrace = null;
        QueueContext context = null;
        lock (traceStore) {
          // Replies for unknown or already finished traces are dropped.
          if (!activeTraces.TryGetValue(a.TraceNumber, out context)) {
            return;
          }
          // An ignore packet discards the whole trace and nothing is reported.
          if (a.IsIgnore) {
            activeTraces.TryRemove(context.Trace.TraceNumber, out context);
            return;
          }
          // A trace joins the stored sample sets on its first reply, not when it is created.
          if (!context.AddedToEntities) {
            traceStore.SampleSets.ListProject(context.Trace);
            context.AddedToEntities = true;
          }
          // Once any reply is not participating the flag stays set, and it later blocks retracing.
          context.PacketsWereRefused = context.PacketsWereRefused | a.IsNotParticipating;
          QueueContext.LineConverter result = new QueueContext.LineConverter();
          result.filterAvailable = a.ReplyAddress;
          result.aul = a.Latency;
          // Target probe replies go to slot 0; hop replies go to the slot of their hop.
          context.Results[a.IsTargetProbe ? 0 : a.Hop] = result;
          // The target probe's latency is written and reported at the target hop only while
          // get_AllocateOutline is true; otherwise this reply is not reported.
          if (a.IsTargetProbe) {
            context.TargetProbeResult = a.Latency;
            if (context.get_AllocateOutline()) {
              BuilderQueue probeLatencies = context.get_OrderAssistant();
              probeLatencies[context.TargetPositioningHop] = context.TargetProbeResult;
              reportHop = context.TargetPositioningHop;
            } else {
              reportHopResult = false;
            }
          } else if (a.IsTimeoutOrNotParticipating) {
            ushort timeoutLastHop = context.get_OrderAssistant();
            if (a.Hop <= timeoutLastHop) {
              ResourceLayout timeoutRoute = context.get_OrderAssistant();
              if (!timeoutRoute.Hosts.HasHostAtHop(a.Hop)) {
                timeoutRoute.Hosts.Set(a.Hop, knownHosts.EmptyHost);
                context.OrderAssistant();
              }
              BuilderQueue timeoutLatencies = context.get_OrderAssistant();
              timeoutLatencies[a.Hop] = a.Latency;
            } else {
              reportHopResult = false;
            }
          } else {
            ushort replyLastHop = context.get_OrderAssistant();
            // A reply for the last hop resolves the earlier hops that have usable latencies.
            if (a.Hop == replyLastHop) {
              MarkResolvedHops(context, replyLastHop, ref resolvedHops);
            }
            if (a.IsTargetIP) {
              // If an earlier hop already answered from the target address, this reply is a deeper
              // duplicate and is not reported.
              for (int hop = 1; hop < context.Results.Length; hop++) {
                if (context.Results[hop] != null && context.Results[hop].filterAvailable.Equals(a.TargetAddress) && hop < a.Hop) {
                  reportHopResult = false;
                  break;
                }
              }
              // A target reply no deeper than the current target hop moves the target here: the
              // route is cut at this hop with the target host placed only at it.
              if (reportHopResult && a.Hop <= context.TargetPositioningHop) {
                context.TargetPositioningHop = a.Hop;
                context.Trace.TargetPositionerResponded = true;
                ResourceLayout targetRoute = context.get_OrderAssistant();
                targetRoute.Hosts[a.Hop] = knownHosts.TargetHost;
                targetRoute.Hosts.RemoveHostsNotAtHop(knownHosts.TargetHost, a.Hop);
                targetRoute.Hosts.ShortenToHop(a.Hop);
                context.OrderAssistant();
                // The target probe latency is written for this hop only when get_RegisterPartition
                // is true; otherwise the reply is not reported.
                if (!context.get_RegisterPartition()) {
                  reportHopResult = false;
                } else {
                  BuilderQueue targetLatencies = context.get_OrderAssistant();
                  targetLatencies[a.Hop] = context.TargetProbeResult;
                }
              } else {
                reportHopResult = false;
              }
            } else {
              ResourceLayout replyRoute = context.get_OrderAssistant();
              bool recorded = false;
              // An intermediate reply is accepted first if the route already has this address at
              // this hop.
              if (replyRoute.Hosts.HasHostAtHop(a.Hop) && replyRoute.Hosts[a.Hop].eus(a.ReplyAddress)) {
                BuilderQueue knownLatencies = context.get_OrderAssistant();
                knownLatencies[a.Hop] = a.Latency;
                recorded = true;
              }
              // Next, the route with this reply placed at the hop is checked against the
              // remembered routes. A match with more responsive hosts is adopted, and the reply is
              // recorded if the adopted route has the address at this hop.
              if (!recorded) {
                RouteHosts candidateHosts = replyRoute.Hosts.Copy();
                VectorList replyHost = new VectorList(string.Empty, a.ReplyAddress, ActionQueue.filterAvailable);
                replyHost.HostID = 1;
                candidateHosts[a.Hop] = replyHost;
                ResourceLayout popularRoute = FindPopularRoute(candidateHosts);
                if (popularRoute != null) {
                  context.Trace.set_OrderAssistant(ResourceLayout.OrderAssistant(popularRoute));
                  context.OrderAssistant();
                  ResourceLayout adoptedRoute = context.get_OrderAssistant();
                  VectorList knownHost;
                  if (adoptedRoute.Hosts.TryGetHost(a.Hop, out knownHost) && knownHost.eus(a.ReplyAddress)) {
                    BuilderQueue adoptedLatencies = context.get_OrderAssistant();
                    adoptedLatencies[a.Hop] = a.Latency;
                    recorded = true;
                  }
                }
              }
              // Finally, a host is looked up or added for the address, placed at this hop and
              // removed from every other hop.
              if (!recorded) {
                List<VectorList> candidates = context.eud(a.ReplyAddress);
                VectorList host = knownHosts.GetOrAddHost(string.Empty, a.ReplyAddress, string.Empty, candidates);
                ResourceLayout newRoute = context.get_OrderAssistant();
                newRoute.Hosts[a.Hop] = host;
                newRoute.Hosts.RemoveHostsNotAtHop(host, a.Hop);
                BuilderQueue newLatencies = context.get_OrderAssistant();
                newLatencies[a.Hop] = a.Latency;
                context.OrderAssistant();
              }
            }
          }
          // Runs for every reply that gets this far; it returns immediately for target replies.
          UpdateOtherTraces(context, a);
          if (context.get_ProcessNetwork()) {
            bool retrace = false;
            // The first retrace case: get_AllocateOutline and the other get_OrderAssistant flag
            // are both false and the route does not end at the target host.
            if (!context.get_AllocateOutline() && !context.get_OrderAssistant()) {
              ResourceLayout finishedRoute = context.get_OrderAssistant();
              if (finishedRoute.Hosts.LastHost != knownHosts.TargetHost) {
                retrace = true;
              }
            }
            if (!retrace) {
              // If the target probe result fails AllocateOutline and get_AllocateOutline is false,
              // the route counts as changed when it differs from MatchingRoute, or there is none,
              // and no remembered route matches it.
              if (!AssemblySettings.AllocateOutline(context.TargetProbeResult) && !context.get_AllocateOutline()) {
                ResourceLayout matchingRoute = context.MatchingRoute;
                bool routeChanged = true;
                if (matchingRoute != null) {
                  ResourceLayout currentRoute = context.get_OrderAssistant();
                  routeChanged = !matchingRoute.Hosts.HasSameHosts(currentRoute.Hosts);
                }
                if (routeChanged) {
                  ResourceLayout changedRoute = context.get_OrderAssistant();
                  if (FindPopularRoute(changedRoute.Hosts) != null) {
                    routeChanged = false;
                  }
                }
                if (routeChanged && !context.get_OrderAssistant()) {
                  retrace = true;
                } else if (context.Trace.TraceNumber - lastRetraceNumber >= 5) {
                  List<ClientDictionary> recent = GetRecentTraces(context.Trace.TraceNumber, 4);
                  if (recent.Count >= 4) {
                    if (recent.All(t => t.get_OrderAssistant().Hosts.HasSameHosts(context.get_OrderAssistant().Hosts) && !t.TargetPositionerResponded)) {
                      if (!context.get_OrderAssistant()) {
                        lastRetraceNumber = context.Trace.TraceNumber;
                        retrace = true;
                      }
                    }
                  }
                }
              }
            }
            // Refused packets suppress any retrace.
            if (context.PacketsWereRefused) {
              retrace = false;
            }
            // Extra probes start at the first hop past the current slots: at most five, and never
            // past filterAvailable. With 20 slots and filterAvailable 30, hops 20 to 24 are sent.
            // A target host at the end of the route is removed first because the route is being
            // extended past it.
            if (retrace && context.Results.Length < QueueContext.filterAvailable) {
              ResourceLayout shortRoute = context.get_OrderAssistant();
              if (shortRoute.Hosts.LastHost == knownHosts.TargetHost) {
                shortRoute.Hosts.Remove(shortRoute.Hosts.LastHopNumber);
              }
              int extraHops = Math.Min(5, QueueContext.filterAvailable - context.Results.Length + 1);
              PacketInformation[] extraProbes = DialogDesigner.OrderAssistant(extraHops);
              CollectorSettings settings = settingsProvider();
              for (ushort i = 0; i < extraHops; i++) {
                PacketInformation probe = new PacketInformation(this.collectorId, a.TraceNumber, this.knownHosts.TargetHost.IPAddress, settings.PingTypeID, (ushort)(context.Results.Length + i), settings.PacketSize, settings.Timeout, settings.InterHopDelay, settings.TosDSCPHeaderByte, settings.GetCargoValue(), settings.AllowPacketFragmentation);
                probe.GeneratorSettings = settings.PacketGenSettings;
                extraProbes[i] = probe;
              }
              context.OrderAssistant(extraHops);
              this.probeQueue.OrderAssistant(extraProbes);
            } else {
              // While get_AllocateOutline is false, the target is placed at the end of the route,
              // or one hop past its last hop, with the target probe latency, and that hop becomes
              // the reported hop.
              if (!context.get_AllocateOutline()) {
                context.Trace.TargetPositionerResponded = false;
                ResourceLayout endRoute = context.get_OrderAssistant();
                ushort targetHop;
                if (endRoute.Hosts.LastHost == knownHosts.TargetHost) {
                  targetHop = endRoute.Hosts.LastHopNumber;
                } else {
                  targetHop = (ushort)(endRoute.Hosts.LastHopNumber + 1);
                  endRoute.Hosts.Set(targetHop, knownHosts.TargetHost);
                  context.OrderAssistant();
                }
                BuilderQueue endLatencies = context.get_OrderAssistant();
                endLatencies[targetHop] = context.TargetProbeResult;
                context.TargetPositioningHop = targetHop;
                reportHop = targetHop;
                reportHopResult = true;
              }
              // Duplicate ordering is fixed and hops up to the target hop are resolved. The route
              // may then be swapped for a better remembered one and is stored through
              // traceStore.Routes, and the instance that call returns becomes the trace's route.
              ResourceLayout orderedRoute = context.get_OrderAssistant();
              orderedRoute.Hosts.FixDuplicateOrdering();
              MarkResolvedHops(context, context.TargetPositioningHop, ref resolvedHops);
              ResourceLayout completedRoute = context.get_OrderAssistant();
              ResourceLayout knownRoute = FindPopularRoute(completedRoute.Hosts);
              if (knownRoute != null) {
                context.Trace.set_OrderAssistant(ResourceLayout.OrderAssistant(knownRoute));
                context.OrderAssistant();
              }
              ResourceLayout routeToStore = context.get_OrderAssistant();
              bool added;
              ResourceLayout storedRoute = traceStore.Routes.OrderAssistant(routeToStore, out added);
              context.Trace.set_OrderAssistant(storedRoute);
              context.Trace.IsComplete = true;
              QueueContext removed;
              // Removing the context ends reply handling for this trace; any later replies are
              // dropped at the lookup above.
              activeTraces.TryRemove(a.TraceNumber, out removed);
              completedTrace = context.Trace;
            }
          }
        }
        // Reports run outside the lock, so the atl callback and event handlers never run while the
        // traceStore lock is held.
        if (resolvedHops != null) {
          resolvedHops.ForEach(p => ReportHop(p.Context.Trace, p.Hop));
        }
        if (completedTrace != null) {
          RememberRoute(completedTrace.get_OrderAssistant());
          if (this.traceCompleted != null) {
            this.traceCompleted(this, completedTrace);
          }
        }
        if (reportHopResult) {
          ReportHop(context.Trace, reportHop);
        }
      } catch (Exception ex) {
        errorHandler(ex);
      }
    }

    /// <summary>
    /// Returns the remembered route that Matches the given hosts and has strictly more responsive
    /// hosts than they do, preferring the most. Hosts with 6 responsive, for example, are only
    /// replaced by a match with 7 or more, and ties keep the earlier route. Returns null when no
    /// route qualifies.
    /// </summary>
    ResourceLayout FindPopularRoute(RouteHosts a) {
      lock (PopularRoutes) {
        ResourceLayout best = null;
        int bestResponsive = a.ResponsiveHosts;
        foreach (ResourceLayout route in PopularRoutes) {
          if (route.Hosts.Matches(a)) {
            int responsive = route.Hosts.ResponsiveHosts;
            if (responsive > bestResponsive) {
              best = route;
              bestResponsive = responsive;
            }
          }
        }
        return best;
      }
    }

    /// <summary>
    /// Moves the route to the newest position, comparing by reference. Nothing changes if it is
    /// already last, an earlier entry is removed so it appears once, and the oldest entries drop
    /// off beyond 100.
    /// </summary>
    void RememberRoute(ResourceLayout a) {
      lock (PopularRoutes) {
        if (PopularRoutes.Count > 0) {
          if (PopularRoutes[PopularRoutes.Count-1] == a) {
            return;
          }
        }
        for (int d = PopularRoutes.Count-2; d >= 0; d--) {
          if (PopularRoutes[d] == a) {
            PopularRoutes.RemoveAt(d);
            break;
          }
        }
        PopularRoutes.Add(a);
        while (PopularRoutes.Count > 100) {
          PopularRoutes.RemoveAt(0);
        }
      }
    }

    /// <summary>
    /// Gathers up to count traces numbered below traceNumber, newest first: open traces first, then
    /// stored traces from newest. A stored trace is skipped unless it is older than the last one
    /// collected, so the order stays strictly descending without repeats. Fewer than count are
    /// returned when not enough exist.
    /// </summary>
    List<ClientDictionary> GetRecentTraces(long traceNumber, int count) {
      List<ClientDictionary> traces = activeTraces
        .Where(p => p.Key < traceNumber)
        .OrderByDescending(p => p.Key)
        .Take(count)
        .Select(p => p.Value.Trace)
        .ToList();
      for (int e = traceStore.SampleSets.get_ListProject().Count - 1; e >= 0; e--) {
        if (traces.Count >= count) {
          break;
        }
        ClientDictionary f = traceStore.SampleSets.get_ListProject()[e];
        if (f.TraceNumber < traceNumber) {
          ClientDictionary h = traces.LastOrDefault();
          if (h != null) {
            if (f.TraceNumber >= h.TraceNumber) {
              continue;
            }
          }
          traces.Add(f);
        }
      }
      return traces;
    }

    /// <summary>
    /// Applies an intermediate reply or timeout to each other open trace that has a slot for this
    /// hop and no result there. A timeout gives such a trace the empty host at a hop it has not
    /// filled yet, provided its last hop lies beyond it. Otherwise the reply's host is placed at
    /// the hop only when the two routes never hold different hosts at the same hop whose addresses
    /// both pass PluginScope.ProcessNetwork.
    /// </summary>
    void UpdateOtherTraces(QueueContext a, PacketInformation b) {
      if (b.IsTargetIP || b.IsTargetProbe) {
        return;
      }
      foreach (QueueContext other in this.activeTraces.Values) {
        if (other == a) {
          continue;
        }
        if (other.Results.Length <= b.Hop) {
          continue;
        }
        if (other.Results[b.Hop] != null) {
          continue;
        }
        if (b.IsTimeoutOrNotParticipating) {
          ResourceLayout otherRoute = other.get_OrderAssistant();
          if (!otherRoute.Hosts.HasHostAtHop(b.Hop)) {
            ushort otherLastHop = other.get_OrderAssistant();
            if (otherLastHop <= b.Hop) {
              continue;
            }
            ResourceLayout emptyRoute = other.get_OrderAssistant();
            emptyRoute.Hosts[b.Hop] = this.knownHosts.EmptyHost;
            other.OrderAssistant();
            continue;
          }
        }
        bool compatible = true;
        ResourceLayout compareRoute = other.get_OrderAssistant();
        foreach (KeyValuePair<ushort, VectorList> entry in compareRoute.Hosts) {
          // A timeout never overwrites a host that the other route already has at this hop.
          if (entry.Key == b.Hop && b.IsTimeoutOrNotParticipating) {
            compatible = false;
            break;
          }
          ResourceLayout ownRoute = a.get_OrderAssistant();
          VectorList ownHost;
          if (ownRoute.Hosts.TryGetHost(entry.Key, out ownHost)) {
            if (ownHost != entry.Value && PluginScope.ProcessNetwork(ownHost.IPAddress) && PluginScope.ProcessNetwork(entry.Value.IPAddress)) {
              compatible = false;
              break;
            }
          }
        }
        if (compatible) {
          ResourceLayout existingRoute = other.get_OrderAssistant();
          // Nothing changes when the other trace already has this address at the hop.
          if (existingRoute.Hosts.HasHostAtHop(b.Hop) && existingRoute.Hosts[b.Hop] != null && existingRoute.Hosts[b.Hop].eus(b.ReplyAddress)) {
            continue;
          }
          List<VectorList> candidates = other.eud(b.ReplyAddress);
          VectorList host = knownHosts.GetOrAddHost(string.Empty, b.ReplyAddress, string.Empty, candidates);
          ResourceLayout updatedRoute = other.get_OrderAssistant();
          updatedRoute.Hosts[b.Hop] = host;
          other.OrderAssistant();
          ResourceLayout refreshedRoute = other.get_OrderAssistant();
          refreshedRoute.Hosts.RemoveHostsNotAtHop(host, b.Hop);
          other.OrderAssistant();
        }
      }
    }

    /// <summary>
    /// Sends one hop result to atl, or nothing if atl is unset or the route has no host at that
    /// hop. The route's host IDs are attached only for a trace newer than the last one that sent
    /// them, and only when they differ.
    /// </summary>
    void ReportHop(ClientDictionary a, ushort b) {
      if (this.atl == null || !a.get_OrderAssistant().Hosts.HasHostAtHop(b)) {
        return;
      }
      VectorList c = a.get_OrderAssistant().Hosts[b];
      PcitureScope d = new PcitureScope(collectorId, c.HostID, a.TraceDatime);
      d.TraceNumber = a.TraceNumber;
      d.HopNumber = b;
      d.TraceInterval = a.TraceInterval;
      d.TraceComplete = a.IsComplete;
      d.Latency = a.HostLatencies[b];
      int[] e = a.get_OrderAssistant().Hosts.GetHostIDs();
      if (a.TraceNumber > lastRouteTraceNumber) {
        if (RouteChanged(e)) {
          d.RouteHosts = e;
          lastRouteHostIds = d.RouteHosts;
          lastRouteTraceNumber = a.TraceNumber;
        }
      }
      atl.Invoke(d);
    }

    /// <summary>
    /// Compares element by element in order; no previous list or a different length counts as
    /// changed. For example, {3,7,9} against {3,8,9} is a change.
    /// </summary>
    bool RouteChanged(int[] a) {
      if (lastRouteHostIds == null || lastRouteHostIds.Length != a.Length) {
        return true;
      }
      for (int b = 0; b < lastRouteHostIds.Length; b++) {
        if (lastRouteHostIds[b] != a[b]) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Pairs a context with a hop resolved under the lock, so the hop can be reported after the
    /// lock is released.
    /// </summary>
    sealed class PartitionSet {
      public ushort Hop;
      public QueueContext Context;
    }
  }
}
