/*
 * Runs repeated traceroute-style traces toward the target host and turns the replies into per-hop
 * samples and completed routes. RunTrace picks a hop count and builds one packet per hop, turning
 * hop 0 into the target probe. It registers a pending entry keyed by trace number, hands the
 * packets to the sender and, unless paused or stopped, queues its own next request one interval
 * later. ProcessPacket records each reply in its pending entry, shares it with other pending
 * traces, and then either probes extra hops or finalizes the route into the sample store. State
 * for pending entries and samples is changed under a lock on sampleStore, and the popular-route
 * list is guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Linq;
using System.Net;
namespace IxdaRex{
public sealed class CommandService{
 public ComponentToken TraceStarted;
 public StubResolver HopSampleReady;
 public Seldevel.Controller.CollectorStatus Status;
 private Func<Seldevel.Controller.CollectorSettings> getSettings;
 private ConnectionList sampleStore;
 private Seldevel.Model.Hosts hosts;
 private SymbolSettings packetSender;
 private string collectorId;
 public static int RouteCacheSize;
 /// <summary>
 /// Traces that have been sent but not finished, keyed by trace number. RunTrace adds entries; they
 /// are removed when the trace completes or when an ignore packet arrives.
 /// </summary>
 private ConcurrentDictionary<long,AddinEditor> pendingTraces=new ConcurrentDictionary<long,AddinEditor>();
 /// <summary>
 /// Recently completed routes, oldest first, capped at 100 by PromoteRoute. Partial routes are
 /// replaced by a matching entry here when that entry has more responsive hosts.
 /// </summary>
 private List<ActionInvoker> popularRoutes=new List<ActionInvoker>(100);
 /// <summary>
 /// The host-id list last attached to a hop sample, and the trace that sent it. The full route is
 /// sent again only for a newer trace whose list differs.
 /// </summary>
 private int[] lastRouteHostIds;
 private long lastRouteTraceNumber;
 /// <summary>
 /// Holds true only until the first CreateTrace call, so the service's first trace is marked first
 /// even without forceFirst.
 /// </summary>
 private bool isFirstTrace=true;
 /// <summary>
 /// The trace number of the last forced retrace, which keeps forced retraces at least 5 traces
 /// apart.
 /// </summary>
 private long lastForcedRetraceNumber;
 private long traceCounter;
 private TimeSpan traceInterval;
 /// <summary>
 /// Once Stop sets this, RunTrace stops queuing follow-up requests. Traces already pending can
 /// still complete.
 /// </summary>
 private bool stopped;

 public CommandService(ConnectionList sampleStore,Seldevel.Model.Hosts hosts,SymbolSettings packetSender,string collectorId,TimeSpan traceInterval,Func<Seldevel.Controller.CollectorSettings> getSettings,CancellationToken cancellationToken){
 this.sampleStore=sampleStore;
 this.packetSender=packetSender;
 this.collectorId=collectorId;
 this.getSettings=getSettings;
 this.hosts=hosts;
 TraceInterval=traceInterval;
 }

 /// Reporter for any trace exceptions
 public event Action<Exception> TraceError;

 /// Raised when a new trace has been completed
 public event EventHandler<ActivityTree> TraceCompleted;

 public List<ActionInvoker> PopularRoutes{get{
 return popularRoutes;
 }
 set{
 popularRoutes=value;
 }
 }
 ///
/// Interval between two sended packets where the target(last hop) is defined by IP
///
public TimeSpan TraceInterval{get{
 return traceInterval;
 }
 set{
 traceInterval=value;
 }
 }

 /// <summary>
 /// The interlocked increment keeps trace numbers unique and increasing even if RunTrace calls
 /// overlap. The first number is 1.
 /// </summary>
 private long NextTraceNumber(){
 return Interlocked.Increment(ref traceCounter);
 }

 public void Stop(){
 stopped=true;
 }

 /// <summary>
 /// Throws for a non-UTC time. The trace is marked first when it is the service's first trace or
 /// when the caller forces it.
 /// </summary>
 private ActivityTree CreateTrace(long traceNumber,ActionInvoker route,DateTime traceTime,TimeSpan interval,bool forceFirst=false){
 if(traceTime.Kind!=DateTimeKind.Utc){
 throw new Exception(string.Format(BuilderResolver.IncreaseConfig(88099),traceTime.Kind));
 }
 ActivityTree trace=new ActivityTree(traceNumber,isFirstTrace||forceFirst,traceTime,interval,route);
 isFirstTrace=false;
 return trace;
 }

 public void RunTrace(TimeSpan defaultInterHopDelay,bool forceStart,DateTime scheduledTime){
 try{
 Seldevel.Controller.CollectorSettings settings=getSettings.Invoke();
 bool isDelayed=false;
 TimeSpan delay=RegistryService.IncreaseConfig(DateTime.UtcNow,scheduledTime);
 // A delay between the scheduled time and now that passes the ten-second check marks the trace as
 // delayed, which treats it like a forced start.
 if(ComponentConverter.IncreaseConfig(delay,TimeSpan.FromSeconds(10.0))){
 isDelayed=true;
 }
 DateTime traceTime=DateTime.UtcNow;
 Seldevel.PacketGenerator.PacketInformation[] packets;
 long traceNumber=NextTraceNumber();
 ActivityTree trace;
 ActionInvoker route;
 ActionInvoker baseRoute=EditorType.managerMap;
 int hopCount=0;
 // ProcessPacket takes the same lock, so the hop count and the base route are read while no reply
 // is changing them.
 lock(sampleStore){
 ActionInvoker lastRoute=EditorType.managerMap;
 // A pending trace that has already located the target sets the hop count to one past that hop.
 // For example, a target at hop 7 gives a hop count of 8.
 foreach(KeyValuePair<long,AddinEditor> pending in pendingTraces){
 if(pending.Value.HasTargetPositioningHop){
 hopCount=pending.Value.TargetPositioningHop+1;
 break;
 }
 }
 if(hopCount==0){
 // Otherwise the newest stored sample with a complete route decides the count, at one past its
 // last hop. With no such sample, the whole hop range up to MaxHopIndex is probed.
 for(int index=sampleStore.SampleSets.Count-1;index>=0;index--){
 ActivityTree sample=sampleStore.SampleSets.Values[index];
 if(sample.Route.IsComplete){
 lastRoute=sampleStore.SampleSets.Values[index].Route;
 hopCount=lastRoute.Hosts.LastHopNumber+1;
 break;
 }
 }
 if(hopCount==0){
 hopCount=AddinEditor.MaxHopIndex+1;
 }
 }
 // The hop count is capped at AddinEditor.MaxHopIndex + 1, however far a pending or stored route
 // reached.
 hopCount=Math.Min(hopCount,AddinEditor.MaxHopIndex+1);
 // If no complete route was found, the newest stored sample's route is used even when it is
 // incomplete, so the new trace starts from the latest known route.
 if(lastRoute==null&&sampleStore.SampleSets.Count>0){
 IList<ActivityTree> samples=sampleStore.SampleSets.Values;
 lastRoute=samples[sampleStore.SampleSets.Count-1].Route;
 }
 if(lastRoute!=null){
 baseRoute=lastRoute;
 route=ActionInvoker.IncreaseConfig(baseRoute);
 }else{
 route=new ActionInvoker();
 }
 packets=GroupOptions.IncreaseConfig(hopCount);
 trace=CreateTrace(traceNumber,route,traceTime,TraceInterval,forceStart||isDelayed);
 }
 if(TraceStarted!=null){
 StubSerializer info=new StubSerializer();
 info.TraceNum=trace.TraceNumber;
 info.TraceDatime=trace.TraceDatime;
 info.TraceInterval=trace.TraceInterval;
 TraceStarted.Invoke(info);
 }
 // The entry is registered before the packets are sent, so replies that come back find it in
 // pendingTraces.
 pendingTraces.TryAdd(traceNumber,new AddinEditor(trace,baseRoute,(ushort)(int)GroupFactory.IncreaseConfig(packets)));
 TimeSpan interHopDelay;
 // When the configured inter-hop delay passes the zero check, the caller's default delay is used
 // instead.
 if(ControlTable.IncreaseConfig(settings.InterHopDelay,TimeSpan.Zero)){
 interHopDelay=defaultInterHopDelay;
 }else{
 interHopDelay=settings.InterHopDelay;
 }
 for(ushort hop=0;hop<(int)GroupFactory.IncreaseConfig(packets);hop++){
 Seldevel.PacketGenerator.PacketInformation packet=new Seldevel.PacketGenerator.PacketInformation(collectorId,traceNumber,hosts.TargetHost.IPAddress,settings.PingTypeID,hop,settings.PacketSize,settings.Timeout,interHopDelay,settings.TosDSCPHeaderByte,settings.GetCargoValue(),settings.AllowPacketFragmentation);
 packet.GeneratorSettings=settings.PacketGenSettings;
 packets[hop]=packet;
 }
 // The hop-0 packet becomes the target probe. ProcessPacket stores its reply in Results[0] and
 // TargetProbeResult.
 packets[0].MakeTargetProbe();
 packetSender.IncreaseConfig(packets);
 // The follow-up request carries this trace's hop count and is due one TraceInterval after the
 // time CreateTraceRequest assigns.
 if(Status!=Seldevel.Controller.CollectorStatus.Paused&&!stopped){
 FormProvider next=CreateTraceRequest(false);
 next.MostRecentHopCount=hopCount;
 next.When=next.When+TraceInterval.Ticks;
 packetSender.IncreaseConfig(next);
 }
 }catch(Exception ex){
 TraceError.Invoke(ex);
 }
 }

 public FormProvider CreateTraceRequest(bool isStartTrace){
 // MostRecentHopCount defaults to MaxHopIndex. ForcePausedTreshold is derived from the current UTC
 // time and three trace intervals; for example, a 2-second interval gives a 6-second span.
 FormProvider request=new FormProvider{IsStartTrace=isStartTrace,Callback=new DeploymentTree(RunTrace),CollectorID=collectorId,TraceInterval=TraceInterval,MostRecentHopCount=AddinEditor.MaxHopIndex,When=PluginProvider.IncreaseConfig(),ForcePausedTreshold=SolutionConverter.IncreaseConfig(DateTime.UtcNow,TimeSpan.FromMilliseconds(TraceInterval.TotalMilliseconds*3))};
 return request;
 }

 /// <summary>
 /// Walks hops from 1 up to, but not including, upToHop. Hop 0 holds the target probe, so it is
 /// skipped. A hop is filled only when it has a result and its latency checks pass. A hop with no
 /// host gets the empty host and takes the result's latency. Filled hops are queued in
 /// hopsToReport, which is created on first use, so null means nothing to report.
 /// </summary>
 private void FillMissingHops(AddinEditor pending,ushort upToHop,ref List<PendingHop> hopsToReport){
 for(ushort hop=1;hop<upToHop&&hop<(int)IconScope.IncreaseConfig(pending.Results);hop=(ushort)(hop+1)){
 if(pending.Results[hop]==null){
 continue;
 }
 if(!GroupLoader.CopyResource(pending.Results[hop].Latency)){
 continue;
 }
 GroupHelper latencies=pending.HostLatencies;
 if(latencies.ContainsKey(hop)){
 float latency=pending.HostLatencies[hop];
 if(!GroupLoader.PublishReference(latency)){
 continue;
 }
 }
 if(!pending.TraceRoute.Hosts.HasHostAtHop(hop)){
 pending.TraceRoute.Hosts.Set(hop,hosts.EmptyHost);
 pending.UpdateHostLatencies();
 }
 pending.HostLatencies[hop]=pending.Results[hop].Latency;
 if(hopsToReport==null){
 hopsToReport=new List<PendingHop>();
 }
 hopsToReport.Add(new PendingHop{Hop=hop,Entry=pending});
 }
 }

 /// <summary>
 /// Updates the pending entry under the lock. Hop samples, route promotion and TraceCompleted are
 /// raised only after the lock is released. Replies for unknown trace numbers are dropped.
 /// </summary>
 public void ProcessPacket(Seldevel.PacketGenerator.PacketInformation packet){
 bool? sameRoute=default(bool?);
 try{
 List<PendingHop> hopsToReport=null;
 ushort reportHop=packet.Hop;
 bool reportSample=true;
 ActivityTree completedTrace=AssemblyFactory.managerMap;
 AddinEditor pending=RegistrySet.managerMap;
 lock(sampleStore){
 if(!pendingTraces.TryGetValue(packet.TraceNumber,out pending)){
 return;
 }
 // An ignore packet drops the whole pending trace.
 if(packet.IsIgnore){
 pendingTraces.TryRemove(pending.Trace.TraceNumber,out pending);
 return;
 }
 // The trace joins the sample set on its first reply, and only once.
 if(!pending.AddedToEntities){
 sampleStore.SampleSets.PrintOptions(pending.Trace);
 pending.AddedToEntities=true;
 }
 // A single not-participating reply marks the whole trace, and that mark later cancels any
 // retrace.
 pending.PacketsWereRefused=pending.PacketsWereRefused|packet.IsNotParticipating;
 AddinEditor.FormTree result=new AddinEditor.FormTree();
 result.Address=packet.ReplyAddress;
 result.Latency=packet.Latency;
 pending.Results[packet.IsTargetProbe?0:packet.Hop]=result;
 if(packet.IsTargetProbe){
 pending.TargetProbeResult=packet.Latency;
 // The probe latency is reported at the target hop once that hop is known. Until then no sample is
 // reported for it.
 if(pending.HasTargetPositioningHop){
 pending.HostLatencies[pending.TargetPositioningHop]=pending.TargetProbeResult;
 reportHop=pending.TargetPositioningHop;
 }else{
 reportSample=false;
 }
 }else if(packet.IsTimeout){
 // A timeout at or below the last valid hop records the empty host and the timeout latency. A
 // timeout beyond that hop is not reported.
 if(packet.Hop<=pending.LastValidHop){
 if(!pending.TraceRoute.Hosts.HasHostAtHop(packet.Hop)){
 pending.TraceRoute.Hosts.Set(packet.Hop,hosts.EmptyHost);
 pending.UpdateHostLatencies();
 }
 pending.HostLatencies[packet.Hop]=packet.Latency;
 }else{
 reportSample=false;
 }
 }else{
 // A reply at the last valid hop fills in any results already present for the hops below it.
 if(packet.Hop==pending.LastValidHop){
 FillMissingHops(pending,pending.LastValidHop,ref hopsToReport);
 }
 if(packet.IsTargetIP){
 // A target reply is dropped if an earlier hop already answered from the target address. If it is
 // at or before the current target hop, the route is cut at this hop, with the target host placed
 // there.
 for(int hop=1;hop<(int)IconScope.IncreaseConfig(pending.Results);hop++){
 if(pending.Results[hop]!=null&&pending.Results[hop].Address.Equals(packet.TargetAddress)&&hop<packet.Hop){
 reportSample=false;
 break;
 }
 }
 if(reportSample&&packet.Hop<=pending.TargetPositioningHop){
 pending.TargetPositioningHop=packet.Hop;
 pending.Trace.TargetPositionerResponded=true;
 pending.TraceRoute.Hosts[packet.Hop]=hosts.TargetHost;
 pending.TraceRoute.Hosts.RemoveHostsNotAtHop(hosts.TargetHost,packet.Hop);
 pending.TraceRoute.Hosts.ShortenToHop(packet.Hop);
 pending.UpdateHostLatencies();
 // The target hop is reported only once the probe latency exists, because that latency is what the
 // target hop records.
 if(!pending.HasTargetProbeResult){
 reportSample=false;
 }else{
 pending.HostLatencies[packet.Hop]=pending.TargetProbeResult;
 }
 }else{
 reportSample=false;
 }
 }else if(pending.TraceRoute.Hosts.HasHostAtHop(packet.Hop)&&pending.TraceRoute.Hosts[packet.Hop].dyp(packet.ReplyAddress)){
 pending.HostLatencies[packet.Hop]=packet.Latency;
 }else{
 // Otherwise a copy of the route, with a placeholder host at this hop, is matched against the
 // popular routes. A known route is adopted when it has the reply address at this hop. If it does
 // not, the host is looked up or added, and hosts not at this hop are removed.
 Seldevel.Model.RouteHosts candidate=pending.TraceRoute.Hosts.Copy();
 EditorScope replyHost=new EditorScope(string.Empty,packet.ReplyAddress,MethodEditor.managerMap);
 replyHost.HostID=1;
 candidate[packet.Hop]=replyHost;
 ActionInvoker knownRoute=FindPopularRoute(candidate);
 bool matched=false;
 if(knownRoute!=null){
 pending.Trace.Route=(ActionInvoker.IncreaseConfig(knownRoute));
 pending.UpdateHostLatencies();
 EditorScope existing;
 if(pending.TraceRoute.Hosts.TryGetHost(packet.Hop,out existing)&&existing.dyp(packet.ReplyAddress)){
 pending.HostLatencies[packet.Hop]=packet.Latency;
 matched=true;
 }
 }
 if(!matched){
 List<EditorScope> candidates=pending.GetHostsFrom(packet.ReplyAddress);
 EditorScope host=hosts.GetOrAddHost(string.Empty,packet.ReplyAddress,string.Empty,candidates);
 pending.TraceRoute.Hosts[packet.Hop]=host;
 pending.TraceRoute.Hosts.RemoveHostsNotAtHop(host,packet.Hop);
 pending.HostLatencies[packet.Hop]=packet.Latency;
 pending.UpdateHostLatencies();
 }
 }
 }
 // Copies this hop reply into other pending traces whose routes agree with this one.
 ApplyToOtherTraces(pending,packet);
 if(pending.AllResultsPresent){
 bool retrace=false;
 // Once all results are in, a trace with no target hop that has not reached max hops and does not
 // end at the target host probes further.
 if(!pending.HasTargetPositioningHop&&!pending.IsAtMaxHops){
 if(pending.TraceRoute.Hosts.LastHost!=hosts.TargetHost){
 retrace=true;
 }
 }
 if(!retrace){
 // When no target hop is known and the probe check fails, the route is compared with the matching
 // route. A change that no popular route explains causes a retrace.
 if(!GroupLoader.RebuildControl(pending.TargetProbeResult)&&!pending.HasTargetPositioningHop){
 ActionInvoker matchingRoute=pending.MatchingRoute;
 if(matchingRoute==null){
 DeviceAttribute.IncreaseConfig(ref sameRoute);
 }else{
 sameRoute=matchingRoute.Hosts.HasSameHosts(pending.TraceRoute.Hosts);
 }
 bool routeChanged=!sameRoute.GetValueOrDefault();
 if(routeChanged&&FindPopularRoute(pending.TraceRoute.Hosts)!=null){
 routeChanged=false;
 }
 if(routeChanged&&!pending.IsAtMaxHops){
 retrace=true;
 }else if(pending.Trace.TraceNumber-lastForcedRetraceNumber>=5){
 List<ActivityTree> recent=GetRecentTraces(pending.Trace.TraceNumber,4);
 if(recent.Count>=4&&recent.All(previous=>previous.Route.Hosts.HasSameHosts(pending.TraceRoute.Hosts)&&!previous.TargetPositionerResponded)){
 if(!pending.IsAtMaxHops){
 lastForcedRetraceNumber=pending.Trace.TraceNumber;
 retrace=true;
 }
 }
 }
 }
 }
 if(pending.PacketsWereRefused){
 retrace=false;
 }
 // Extra hops are probed only while the result count is below AddinEditor.MaxHopIndex.
 if(retrace&&(int)IconScope.IncreaseConfig(pending.Results)<AddinEditor.MaxHopIndex){
 // A trailing target host is removed so the extra hops can probe past it.
 if(pending.TraceRoute.Hosts.LastHost==hosts.TargetHost){
 pending.TraceRoute.Hosts.Remove(pending.TraceRoute.Hosts.LastHopNumber);
 }
 // At most 5 extra hops are probed, numbered on from the current result count. For example, if
 // MaxHopIndex were 30 and 28 results existed, hops 28, 29 and 30 would be sent.
 int extraHops=Math.Min(5,AddinEditor.MaxHopIndex-(int)IconScope.IncreaseConfig(pending.Results)+1);
 Seldevel.PacketGenerator.PacketInformation[] extraPackets=GroupOptions.IncreaseConfig(extraHops);
 Seldevel.Controller.CollectorSettings settings=getSettings.Invoke();
 for(ushort index=0;index<extraHops;index=(ushort)(index+1)){
 ushort hop=(ushort)((int)IconScope.IncreaseConfig(pending.Results)+index);
 // These packets use settings.InterHopDelay directly, without the default fallback that RunTrace
 // applies.
 Seldevel.PacketGenerator.PacketInformation extra=new Seldevel.PacketGenerator.PacketInformation(collectorId,packet.TraceNumber,hosts.TargetHost.IPAddress,settings.PingTypeID,hop,settings.PacketSize,settings.Timeout,settings.InterHopDelay,settings.TosDSCPHeaderByte,settings.GetCargoValue(),settings.AllowPacketFragmentation);
 extra.GeneratorSettings=settings.PacketGenSettings;
 extraPackets[index]=extra;
 }
 // The entry is grown before sending, so replies for the new hops index inside Results.
 pending.Grow(extraHops);
 packetSender.IncreaseConfig(extraPackets);
 }else{
 // When finalizing with no target hop, the target host is taken as the last hop, or appended one
 // past it. It gets the probe latency and is reported.
 if(!pending.HasTargetPositioningHop){
 pending.Trace.TargetPositionerResponded=false;
 ushort targetHop;
 if(pending.TraceRoute.Hosts.LastHost==hosts.TargetHost){
 targetHop=pending.TraceRoute.Hosts.LastHopNumber;
 }else{
 targetHop=(ushort)(pending.TraceRoute.Hosts.LastHopNumber+1);
 pending.TraceRoute.Hosts.Set(targetHop,hosts.TargetHost);
 pending.UpdateHostLatencies();
 }
 pending.HostLatencies[targetHop]=pending.TargetProbeResult;
 pending.TargetPositioningHop=targetHop;
 reportHop=targetHop;
 reportSample=true;
 }
 // Finalizes the route: fixes the ordering, fills hops up to the target, adopts a better popular
 // route, then swaps in the route returned by sampleStore.Routes.
 pending.TraceRoute.Hosts.FixDuplicateOrdering();
 FillMissingHops(pending,pending.TargetPositioningHop,ref hopsToReport);
 ActionInvoker popularRoute=FindPopularRoute(pending.TraceRoute.Hosts);
 if(popularRoute!=null){
 pending.Trace.Route=(ActionInvoker.IncreaseConfig(popularRoute));
 pending.UpdateHostLatencies();
 }
 bool isNewRoute;
 ActionInvoker storedRoute=sampleStore.Routes.GetRoute(pending.TraceRoute,out isNewRoute);
 pending.Trace.Route=(storedRoute);
 pending.Trace.IsComplete=true;
 AddinEditor removed;
 // Removing the entry and setting completedTrace makes the code after the lock promote the route
 // and raise TraceCompleted.
 pendingTraces.TryRemove(packet.TraceNumber,out removed);
 completedTrace=pending.Trace;
 }
 }
 }
 if(hopsToReport!=null){
 hopsToReport.ForEach(item=>ReportHopSample(item.Entry.Trace,item.Hop));
 }
 if(completedTrace!=null){
 PromoteRoute(completedTrace.Route);
 if(TraceCompleted!=null){
 TraceCompleted(this,completedTrace);
 }
 }
 if(reportSample){
 ReportHopSample(pending.Trace,reportHop);
 }
 }catch(Exception ex){
 TraceError.Invoke(ex);
 }
 }

 /// <summary>
 /// Returns the matching popular route with strictly more responsive hosts than the given route, or
 /// null if none has more. For example, with 4 responsive hosts given and matches having 4 and 6,
 /// the route with 6 is returned.
 /// </summary>
 private ActionInvoker FindPopularRoute(Seldevel.Model.RouteHosts route){
 lock(PopularRoutes){
 ActionInvoker best=EditorType.managerMap;
 int bestResponsive=route.ResponsiveHosts;
 foreach(ActionInvoker candidate in PopularRoutes){
 if(candidate.Hosts.Matches(route)){
 int responsive=candidate.Hosts.ResponsiveHosts;
 if(responsive>bestResponsive){
 best=candidate;
 bestResponsive=responsive;
 }
 }
 }
 return best;
 }
 }

 /// <summary>
 /// Moves the route, compared by reference, to the newest end. The scan starts at Count-2 because
 /// the last slot was already checked. When the list grows past 100 entries, the oldest are
 /// dropped.
 /// </summary>
 private void PromoteRoute(ActionInvoker route){
 lock(PopularRoutes){
 if(PopularRoutes.Count>0&&PopularRoutes[PopularRoutes.Count-1]==route){
 return;
 }
 for(int index=PopularRoutes.Count-2;index>=0;index--){
 if(PopularRoutes[index]==route){
 PopularRoutes.RemoveAt(index);
 break;
 }
 }
 PopularRoutes.Add(route);
 while(PopularRoutes.Count>100){
 PopularRoutes.RemoveAt(0);
 }
 }
 }

 /// <summary>
 /// Collects up to count traces numbered below beforeTraceNumber, newest first. Pending traces come
 /// first, then stored samples from the end, skipping any sample not below the last one collected.
 /// For example, with before=10, pending traces 9 and 8, and samples 6 to 9, the result is 9, 8, 7,
 /// 6.
 /// </summary>
 private List<ActivityTree> GetRecentTraces(long beforeTraceNumber,int count){
 List<ActivityTree> traces=pendingTraces.Where(entry=>entry.Key<beforeTraceNumber).OrderByDescending(entry=>entry.Key).Take(count).Select(entry=>entry.Value.Trace).ToList();
 IList<ActivityTree> samples=sampleStore.SampleSets.Values;
 for(int index=samples.Count-1;index>=0;index--){
 if(traces.Count>=count){
 break;
 }
 ActivityTree sample=samples[index];
 if(sample.TraceNumber<beforeTraceNumber){
 ActivityTree last=traces.LastOrDefault();
 if(last!=null&&sample.TraceNumber>=last.TraceNumber){
 continue;
 }
 traces.Add(sample);
 }
 }
 return traces;
 }

 /// <summary>
 /// Target replies and target probes are never shared. A hop fills another trace only where that
 /// trace has no result at the hop, and only when no host of the other trace differs from the
 /// source's host at the same hop while both pass the address check.
 /// </summary>
 private void ApplyToOtherTraces(AddinEditor source,Seldevel.PacketGenerator.PacketInformation packet){
 if(packet.IsTargetIP||packet.IsTargetProbe){
 return;
 }
 foreach(AddinEditor other in pendingTraces.Values){
 if(other==source){
 continue;
 }
 if((int)IconScope.IncreaseConfig(other.Results)<=packet.Hop||other.Results[packet.Hop]!=null){
 continue;
 }
 // A timeout gives another trace the empty host only below that trace's last valid hop.
 if(packet.IsTimeout&&!other.TraceRoute.Hosts.HasHostAtHop(packet.Hop)){
 if(other.LastValidHop<=packet.Hop){
 continue;
 }
 other.TraceRoute.Hosts[packet.Hop]=hosts.EmptyHost;
 other.UpdateHostLatencies();
 continue;
 }
 bool consistent=true;
 foreach(KeyValuePair<ushort,EditorScope> hop in other.TraceRoute.Hosts){
 if(hop.Key==packet.Hop&&packet.IsTimeoutOrNotParticipating){
 consistent=false;
 break;
 }
 EditorScope sourceHost;
 if(source.TraceRoute.Hosts.TryGetHost(hop.Key,out sourceHost)&&sourceHost!=hop.Value&&PackageResolver.RebuildControl(sourceHost.IPAddress)&&PackageResolver.RebuildControl(hop.Value.IPAddress)){
 consistent=false;
 break;
 }
 }
 if(!consistent){
 continue;
 }
 Seldevel.Model.RouteHosts otherHosts=other.TraceRoute.Hosts;
 if(otherHosts.HasHostAtHop(packet.Hop)&&other.TraceRoute.Hosts[packet.Hop]!=null&&other.TraceRoute.Hosts[packet.Hop].dyp(packet.ReplyAddress)){
 continue;
 }
 List<EditorScope> candidates=other.GetHostsFrom(packet.ReplyAddress);
 EditorScope host=hosts.GetOrAddHost(string.Empty,packet.ReplyAddress,string.Empty,candidates);
 other.TraceRoute.Hosts[packet.Hop]=host;
 other.UpdateHostLatencies();
 other.TraceRoute.Hosts.RemoveHostsNotAtHop(host,packet.Hop);
 other.UpdateHostLatencies();
 }
 }

 /// <summary>
 /// Nothing is sent without a listener or a host at the hop. The host-id list is attached only when
 /// this trace is newer than the last one that carried it and the list differs.
 /// </summary>
 private void ReportHopSample(ActivityTree trace,ushort hop){
 if(HopSampleReady==null||!trace.Route.Hosts.HasHostAtHop(hop)){
 return;
 }
 EditorScope host=trace.Route.Hosts[hop];
 EditorAttribute sample=new EditorAttribute(collectorId,host.HostID,trace.TraceDatime);
 sample.TraceNumber=trace.TraceNumber;
 sample.HopNumber=hop;
 sample.TraceInterval=trace.TraceInterval;
 sample.TraceComplete=trace.IsComplete;
 sample.Latency=trace.HostLatencies[hop];
 int[] hostIds=trace.Route.Hosts.GetHostIDs();
 if(trace.TraceNumber>lastRouteTraceNumber){
 if(RouteChanged(hostIds)){
 sample.RouteHosts=hostIds;
 lastRouteHostIds=sample.RouteHosts;
 lastRouteTraceNumber=trace.TraceNumber;
 }
 }
 HopSampleReady.Invoke(sample);
 }

 /// <summary>
 /// Returns true when there is no previous list, when the lengths differ, or when any position
 /// holds a different host id.
 /// </summary>
 private bool RouteChanged(int[] hostIds){
 if(lastRouteHostIds==null||(int)ProcessService.IncreaseConfig(lastRouteHostIds)!=(int)ProcessService.IncreaseConfig(hostIds)){
 return true;
 }
 for(int index=0;index<(int)ProcessService.IncreaseConfig(lastRouteHostIds);index++){
 if(lastRouteHostIds[index]!=hostIds[index]){
 return true;
 }
 }
 return false;
 }

 /// <summary>
 /// Pairs a hop with its pending entry, so hop samples can be reported after the lock is released.
 /// </summary>
 private sealed class PendingHop{
 public ushort Hop;
 public AddinEditor Entry;
 }
}
}
