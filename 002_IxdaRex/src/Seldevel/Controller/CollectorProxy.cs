/*
 * Client-side proxy for a remote collector. Most server functions pack their arguments into an
 * object array in parameter order and pass them, with a member name, to DoRemoteFunction. Event
 * accessors register and remove handlers with the base Remotable under resolved event names. On
 * top of this forwarding, the proxy keeps per-instance caches of hosts, host event managers and
 * alert flags. Some of these caches are kept current by events it subscribes to lazily on first
 * use. TargetHost, GetHost and GetHosts share the host cache, so once an id is cached they hand
 * out one IHost object for it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IxdaRex;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;
using Remoting;

namespace Seldevel.Controller {
  [ConstructClass (ConstructType.Client)]
  public class CollectorProxy : Remotable, ICollector, IRemoteCollector {
    public CollectorProxy () : base ()
    {
      
    }

    /// <summary>
    /// Copies the identifying fields from the collector. TargetHostID falls back to 0 when the
    /// collector has no TargetHost; for example, a collector with a null TargetHost gives a proxy
    /// whose TargetHostID is 0. ConfigurationID is not copied.
    /// </summary>
    public static implicit operator CollectorProxy (ToolboxStream collector)
    {
      return new CollectorProxy () {
        CollectorId = collector.CollectorId,
        TargetHostID = collector.TargetHost?.HostID ?? 0,
        SessionID = collector.SessionID,
        OriginalTarget = collector.OriginalTarget,
      };
    }

    /// <summary>
    /// The reverse conversion always yields null.
    /// </summary>
    public static implicit operator ToolboxStream (CollectorProxy proxy)
    {
      return null;
    }

    /// <summary>
    /// Stored as the base ContractID, so setting CollectorId also sets ContractID, and the reverse
    /// holds too.
    /// </summary>
    public string CollectorId {
      get { return base.ContractID; }
      set { base.ContractID = value; }
    }

    public int TargetHostID { get; set; }

    public string SessionID { get; set; }

    public string ConfigurationID { get; set; }

    public string OriginalTarget { get; set; }

    public TimeSpan TraceInterval { get; }

    public IHost TargetHost {
      get {
        // On first access, GetTargetHost fetches the host, and then GetHost is called with its id
        // so that the cached instance for that id is used. Because _TargetHost is assigned first,
        // GetHost finds it by id and caches it without a second remote call. If the server returns
        // null, reading HostID throws.
        if (_TargetHost == null) {
          _TargetHost = GetTargetHost ();
          _TargetHost = GetHost (_TargetHost.HostID);
        }
        return _TargetHost;
      }
    }

    #region Client Event Handlers

    /// <summary>
    /// Each accessor passes the handler to the base Remotable under one resolved event name, and
    /// add and remove use the same name so they pair up.
    /// </summary>
    public event OutlineService HostHasAlertChanged {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86720));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86720));
      }
    }

    public event DeviceResolver PersistenceModeChanged {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86759));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86759));
      }
    }

    /// <summary>
    /// Uses the same resolved event name as HostEventProxy.HostNameChanged. GetHost subscribes
    /// OnHostNameChanged through this accessor.
    /// </summary>
    public event ConditionInvoker HostNameChanged {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86804));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86804));
      }
    }

    public event StubResolver TraceHopEvent {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86835));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86835));
      }
    }

    System.Collections.Concurrent.ConcurrentDictionary<ProcessDesigner, object> statusChangedDelegates = 
      new System.Collections.Concurrent.ConcurrentDictionary<ProcessDesigner, object>();

    public event ProcessDesigner StatusChanged {
      add {
        // The handler is the key and the value is just this. A second add of the same delegate
        // keeps one dictionary entry, but SubscribeEvent is still called each time.
        bool success = statusChangedDelegates.TryAdd(value, this);
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86862));
      }
      remove {
        object temp;
        statusChangedDelegates.TryRemove(value, out temp);
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86862));
      }
    }

    public event BuilderEventArgs CommentsChanged {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86889));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86889));
      }
    }

    public event NodeSettings ConfigurationChanged {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86920));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86920));
      }
    }

    public event DirectoryTree TraceIntervalChanged {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(86961));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(86961));
      }
    }

    public event Action<string> UINotice {
      add {
        base.SubscribeEvent(value, BuilderResolver.IncreaseConfig(87002));
      }
      remove {
        base.UnsubscribeEvent(value, BuilderResolver.IncreaseConfig(87002));
      }
    }

    /// <summary>
    /// Updates the cached IHost in place, so every holder of that object sees the new alias and
    /// host name. Ids that are not in the cache are ignored.
    /// </summary>
    void OnHostNameChanged (IHostNameResolutionArgs a)
    {
      IHost h;
      if (hostIdHostMap.TryGetValue(a.HostID, out h)) {
        h.AliasName = a.AliasName;
        h.HostName = a.HostName;
      }
    }
    #endregion

    #region Server Functions

    /// <summary>
    /// Generic DoRemoteFunction&lt;T&gt; calls return the remote result as T; the non-generic form
    /// is used where there is no result.
    /// </summary>
    public void IncreaseConfig (TimeSpan a)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87019)), new object [1]{a});
    }

    public Seldevel.Persistence.SessionPersistenceMode GetPersistenceMode ()
    {
      return DoRemoteFunction <Seldevel.Persistence.SessionPersistenceMode>(GetMemberName(BuilderResolver.IncreaseConfig(87058)), new object[0] {});
    }

    public void SetPersistenceMode (Seldevel.Persistence.SessionPersistenceMode newMode)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87095)), new object [1] { newMode }); 
    }

    public Seldevel.Controller.CollectorStatus Start ()
    {
      return DoRemoteFunction <Seldevel.Controller.CollectorStatus>(GetMemberName(BuilderResolver.IncreaseConfig(87132)), new object[0] {});
    }

    public Seldevel.Controller.CollectorStatus GetStatus ()
    {
      return DoRemoteFunction <Seldevel.Controller.CollectorStatus>(GetMemberName(), new object[0] {});
    }

    public Seldevel.Controller.CollectorStatus Close ()
    {
      return DoRemoteFunction <Seldevel.Controller.CollectorStatus>(GetMemberName(), new object[0] {});
    }

    public string GetConfigurationID ()
    {
      return DoRemoteFunction <String>(GetMemberName(), new object[0] {});
    }

    public TimeSpan GetTraceInterval ()
    {
      return DoRemoteFunction <TimeSpan>(GetMemberName(), new object[0] {});
    }

    public IRouteHostStats GetTraceStatsByHostIDs (int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
    {
      return DoRemoteFunction<IRouteHostStats>(GetMemberName(), new object[4] { hostIDs, startDatime, endDatime, StatDefIDs });
    }

    public Seldevel.Controller.CollectorStatus Pause ()
    {
      return DoRemoteFunction <Seldevel.Controller.CollectorStatus>(GetMemberName(BuilderResolver.IncreaseConfig(87143)), new object[0] {});
    }

    public IHost GetTargetHost ()
    {
      return DoRemoteFunction <IHost>(GetMemberName(BuilderResolver.IncreaseConfig(87154)), new object[0] {});
    }

    static bool IsConnectivityError (Exception ex)
    {
      if (AssistantSite.IncreaseConfig (ex) != null || Dialog.IncreaseConfig (ex) != null)
        return true;
      BitmapStack inner = OutlineEditor.IncreaseConfig (ex);
      return inner != null && inner.IncreaseConfig<ServiceNotFoundException> ();
    }

    public IRouteHostStats GetTraceStats (DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
    {
      return DoRemoteFunction<IRouteHostStats>(GetMemberName(BuilderResolver.IncreaseConfig(87226)), new object[3] { startDatime, endDatime, StatDefIDs }); 
    }

    public IDataPointBuckets GetDataPointBuckets (int graphHostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
    {
      return DoRemoteFunction <IDataPointBuckets>(GetMemberName(BuilderResolver.IncreaseConfig(87253)), new object[5] {
        graphHostID, startTime, endTime, ticksPerPoint, includeJitter
      });
    }

    public IDateTimeRange GetDataTemporals ()
    {
      return DoRemoteFunction <IDateTimeRange>(GetMemberName(BuilderResolver.IncreaseConfig(87292)), new object[0] {});
    }

    public void EnsureSampleRangeLoaded (DateTime startTime, DateTime endTime, int extraSamplesBefore)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87325)), new object [3] { startTime, endTime, extraSamplesBefore });
    }

    public float GetTargetHostAverageLatency (DateTime startTime, DateTime endTime)
    {
      return DoRemoteFunction <Single>(GetMemberName(BuilderResolver.IncreaseConfig(87372)), new object [2] { startTime, endTime }); 
    }

    public string GetConfigurationName ()
    {
      return DoRemoteFunction <String>(GetMemberName(BuilderResolver.IncreaseConfig(87427)), new object[0] {});
    }
    public void SetConfiguration (string configID)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87505)), new object [1] { configID });
    }
    public void SetTraceInterval (TimeSpan interval)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87571)), new object [1] { interval });
    }

    public int FindHostByIP (IPAddress ip)
    {
      return DoRemoteFunction <Int32>(GetMemberName(BuilderResolver.IncreaseConfig(87604)), new object [1] { ip }); 
    }

    /// <summary>
    /// Looks in three places, in order: the cache, then the already loaded target host, then the
    /// server. The cache is read under its lock, but the remote call runs outside the lock. The
    /// insert re-checks under the lock, so if another thread cached the same id meanwhile, that
    /// instance wins and both callers get one object. A null result is returned but not cached, so
    /// the next call for that id asks the server again.
    /// </summary>
    public IHost GetHost (int hostID)
    {
      // On the first call, this proxy subscribes once so that cached hosts receive name updates
      // from the server.
      if (!hasSubscribedHostNameChanged) {
        hasSubscribedHostNameChanged = true;
        HostNameChanged += OnHostNameChanged;
      }
      IHost h;
      lock (hostIdHostMap) {
        if (hostIdHostMap.TryGetValue(hostID, out h))
          return h;
      }
      // For example, after TargetHost has loaded host 5, GetHost(5) with an empty cache reuses
      // that object instead of making a remote call.
      if (_TargetHost != null && _TargetHost.HostID == hostID) {
        h = _TargetHost;
      } else {
        h = DoRemoteFunction <IHost>(GetMemberName(BuilderResolver.IncreaseConfig(87629)), new object [1] { hostID }); 
      }
      if (h != null) {
        lock (hostIdHostMap) {
          IHost h2;
          if (hostIdHostMap.TryGetValue(hostID, out h2)) {
            h = h2;
          } else {
            hostIdHostMap.Add(hostID, h);
          }
        }
      }
      return h;
    }

    public int IncreaseConfig ()
    {
      return DoRemoteFunction <Int32>(GetMemberName(BuilderResolver.IncreaseConfig(87644)), new object[0] {});
    }

    public List <IComment> GetComments ()
    {
      return DoRemoteFunction <List <IComment>>(GetMemberName(BuilderResolver.IncreaseConfig(87669)), new object[0] {});
    }

    public override void SetTransport (IClientTransport transport)
    {
      base.SetTransport (transport);
    }

    /// <summary>
    /// Filled lazily by TargetHost; GetHost also reads it to skip a remote call for the target's
    /// id.
    /// </summary>
    IHost _TargetHost;

    /// <summary>
    /// Set on the first GetHost call, so OnHostNameChanged is attached at most once through this
    /// path.
    /// </summary>
    bool hasSubscribedHostNameChanged;
    /// <summary>
    /// Set on the first HostHasAlert call; it marks both the event subscription and the one-time
    /// server query as done.
    /// </summary>
    bool hasSubscribed_HostHasAlertChanged;

    /// <summary>
    /// Caches IHostEvents by host id for GetHostEvents; only non-null results are stored.
    /// </summary>
    System.Collections.Generic.Dictionary <int, IHostEvents> managerMap = 
      new System.Collections.Generic.Dictionary <int, IHostEvents>();

    /// <summary>
    /// The shared host cache. GetHost locks on this dictionary while reading and inserting, and
    /// OnHostNameChanged edits its entries in place.
    /// </summary>
    System.Collections.Generic.Dictionary <int, IHost> hostIdHostMap = 
      new System.Collections.Generic.Dictionary <int, IHost>();

    /// <summary>
    /// Alert flags by host id, seeded by the first HostHasAlert call and then overwritten by
    /// OnHostHasAlertChanged.
    /// </summary>
    System.Collections.Generic.Dictionary <int, bool> hostHasAlertMap = 
      new System.Collections.Generic.Dictionary <int, bool>();

    public IComment GetComment (DateTime date, double maxDiffMinutes)
    {
      return DoRemoteFunction<IComment> (GetMemberName(BuilderResolver.IncreaseConfig(87692)), new object[2] { date, maxDiffMinutes });
    }

    public IComment UpdateComment (IComment comment, CommentAction action)
    {
      return DoRemoteFunction<IComment> (GetMemberName(BuilderResolver.IncreaseConfig(87713)), new object[2] { comment, action }); 
    }

    public bool HasBeenPersisted ()
    {
      return DoRemoteFunction<Boolean> (GetMemberName(BuilderResolver.IncreaseConfig(87740)), new object[0] {});
    }

    /// <summary>
    /// Resolves each id through GetHost, so cached ids cost no remote call. The result array keeps
    /// the order of hostIDs and holds null where the server returned no host. A null hostIDs array
    /// throws.
    /// </summary>
    public IHost[] GetHosts (int[] hostIDs)
    {
      List <IHost> hosts = new List<IHost>();
      foreach(int iHostID in hostIDs) {
        hosts.Add (GetHost (iHostID));
      }
      return hosts.ToArray();
    }

    public IHostEvents GetHostEvents (int hostID)
    {
      IHostEvents manager;
      // A cached manager is returned without a remote call. A null result from the server is not
      // cached, so that id is requested again on the next call.
      if (!managerMap.TryGetValue (hostID, out manager)) {
        manager = DoRemoteFunction <IHostEvents>(GetMemberName(BuilderResolver.IncreaseConfig(87773)), new object [1] { hostID });

        if (manager != null) {
          managerMap.Add (hostID, manager);
        }
      }
      return manager;
    }

    public void ReResolveDnsName (int hostID)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87800)), new object [1] { hostID });
    }

    /// <summary>
    /// The cached host's AliasName changes before the remote call, so local views see the new name
    /// at once. If the remote call throws, the local alias stays changed.
    /// </summary>
    public void RenameHost (int hostID, string name)
    {
      IHost h;
      if (hostIdHostMap.TryGetValue (hostID, out h))
        h.AliasName = name;

      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87833)), new object[2] { hostID, name });
    }

    public string GetCsvString (bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
    {
      return DoRemoteFunction <string>(GetMemberName(BuilderResolver.IncreaseConfig(87854)), new object [4] { wideFormat, dateFormat, focusDateStart, focusDateEnd });
    }

    #endregion

    #region Helper View Funcs

    /// <summary>
    /// Only the first call on this proxy asks the server, and it asks only about the hostID passed
    /// to that call. Later calls read hostHasAlertMap, and any id that was neither seeded by that
    /// first call nor reported by an alert-change event reads false. For example, HostHasAlert(3)
    /// fetches and caches host 3; a later HostHasAlert(7) with no event for host 7 returns false
    /// without a remote call.
    /// </summary>
    public bool HostHasAlert (int hostID)
    {
      if (!hasSubscribed_HostHasAlertChanged) {
        hasSubscribed_HostHasAlertChanged = true;
        HostHasAlertChanged += OnHostHasAlertChanged;

        bool hostHasAlert = DoRemoteFunction <bool>(GetMemberName(BuilderResolver.IncreaseConfig(87879)), new object [1] { hostID });
        hostHasAlertMap [hostID] = hostHasAlert;
        return hostHasAlert;
      }

      bool result;
      bool success = hostHasAlertMap.TryGetValue (hostID, out result);
      return result;
    }

    /// <summary>
    /// Sets or overwrites the flag for a.HostID, so hosts never queried still get entries once the
    /// server reports a change for them.
    /// </summary>
    void OnHostHasAlertChanged (IHostHasAlertChangedArgs a)
    {
      hostHasAlertMap [a.HostID] = a.HasAlert;
    }

    public void PersistEntities (string progressLoaderID)
    {
      DoRemoteFunction (GetMemberName(BuilderResolver.IncreaseConfig(87904)), new object [1] { progressLoaderID });
    }

    public bool RequiresEntireDataAggregation ()
    {
      return DoRemoteFunction <Boolean>(GetMemberName(BuilderResolver.IncreaseConfig(87935)), new object[0] {});
    }
    #endregion
  }
}
