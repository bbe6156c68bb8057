/*
 * Keeps an ordered list of per-hop settings for a route, fills it from a collector, and reports
 * changed hops through the HopsUpdated event. Callers queue host or full updates into a concurrent
 * dictionary and set an auto-reset event. A long-running worker started by Start waits for that
 * event, merges the queued entries in ProcessPending, queries the collector over the page's time
 * range, and hands the result to UpdateStats. Every path that mutates hops does so under hopsLock
 * and raises events after releasing it, passing a dictionary of changed hops keyed by list index.
 * SetCollector, GetTargetHost and HostHasTimegraph must be set before updates arrive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
  public sealed class BookmarkStream
  {
    /// <summary>
    /// Supplies the token for ProcessUpdates on the caller's thread and is cancelled only by
    /// Shutdown, so synchronous processing stays possible after Stop.
    /// </summary>
    private CancellationTokenSource shutdownSource = new CancellationTokenSource();
    /// <summary>
    /// Created anew by each Start and read by RunWorker when the task begins; cancelling it ends
    /// the worker loop.
    /// </summary>
    private CancellationTokenSource workerSource;
    /// <summary>
    /// Keyed by host ID, with key -1 marking a full update. Queueing the same host again replaces
    /// its entry, so only the newest date and route per host is kept.
    /// </summary>
    private ConcurrentDictionary<int, PendingUpdate> pendingUpdates = new ConcurrentDictionary<int, PendingUpdate>( 2, 200 );
    private PageList page;
    private ICollector collector;
    /// <summary>
    /// Index i holds the hop numbered i + 1; UpdateHops grows and trims it from the end.
    /// </summary>
    private List<EmulatorSettings> hops = new List<EmulatorSettings>();
    private Object hopsLock = new object();
    private float maxLatency = 1.0f;
    private bool isEmpty;
    private bool isRunning;
    /// <summary>
    /// Starts signaled, so the worker's first wait passes at once. Several Set calls before a wait
    /// release only one pass.
    /// </summary>
    private AutoResetEvent updateSignal = new AutoResetEvent( true );

    public BookmarkStream( PageList page, MethodSite colDefs )
    {
      this.page = page;
      ColDefs = colDefs;
    }

    public static float
      Threshold = 0.005f;

    public QueueSerializer TimeRange
      => page.bvr;

    public TimeSpan StatUpdateDebounceWait { get; set; } = TimeSpan.FromMilliseconds( 50 );

    public MethodSite ColDefs { get; private set; }

    public Func<IHost> GetTargetHost { get; set; }

    public Func<IHost, bool> HostHasTimegraph { get; set; }

    public event Action<string> StatusMessage;

    public event ToolboxStream HostSelected;

    public event DriveLayout HopsUpdated;

    public event Action<Exception> Error;

    public Seldevel.Settings.DisplaySettings DisplaySettings
      => page.bvo;

    public int HopCount
      => hops.Count;

    public float MaxLatency
      => maxLatency;

    public bool IsEmpty
      => isEmpty;

    /// <summary>
    /// A second call while running returns without starting another worker. LongRunning gives the
    /// blocking loop its own thread instead of a pool thread.
    /// </summary>
    public void Start()
    {
      if( isRunning )
      {
        return;
      }

      isRunning = true;
      workerSource = new CancellationTokenSource();

      Task.Factory.StartNew( RunWorker, TaskCreationOptions.LongRunning );
    }

    /// <summary>
    /// The worker checks cancellation only after updateSignal releases it, which Shutdown does by
    /// setting the event.
    /// </summary>
    public void Stop()
    {
      isRunning = false;
      workerSource?.Cancel();
      workerSource = StoreInfo.addressHandle;
    }

    public void SetCollector( ICollector collector )
    {
      this.collector = collector;
    }

    /// <summary>
    /// Compares host references and is false when there are no hops.
    /// </summary>
    public bool TargetIsLastHop
      => ( HopCount > 0 ) && ( hops.Last().Host == GetTargetHost() );

    public List<EmulatorSettings> GetHops()
    {
      return hops;
    }

    /// <summary>
    /// Lays out the header label/value rows with labels right-aligned to the longest label, then a
    /// blank line, then a table of one header row plus one row per hop.
    /// </summary>
    public string GetSummary()
    {
      var lines = new List<string>();
      var header = new List<List<string>>
      {
        new List<string> { ContextTree.ReplaceRegistry( 88446 ), GetTargetHost().PreferredName },
        new List<string> { ContextTree.ReplaceRegistry( 88471 ), GetTargetHost().IPAddress.ToString() },
        new List<string> { ContextTree.ReplaceRegistry( 88478 ), FunctionService.ReplaceRegistry( TimeRange.RebuildDatabase.ToLocalTime().ToString( ContextTree.ReplaceRegistry( 2358 ) ), ContextTree.ReplaceRegistry( 88499 ), TimeRange.BuildDomain.ToLocalTime().ToString( ContextTree.ReplaceRegistry( 2358 ) ) ) }
      };

      var labelWidth = header.Max( row => LabelWidth( row ) );

      lines.AddRange( header.Select( row => FunctionService.ReplaceRegistry( row[0].PadLeft( labelWidth ), ContextTree.ReplaceRegistry( 1941 ), row[1] ) ) );
      lines.Add( String.Empty );

      var table = new List<List<string>>
      {
        new List<string> { ContextTree.ReplaceRegistry( 2846 ), ContextTree.ReplaceRegistry( 88506 ), ContextTree.ReplaceRegistry( 67167 ), ContextTree.ReplaceRegistry( 66601 ), ContextTree.ReplaceRegistry( 66752 ), ContextTree.ReplaceRegistry( 66436 ), ContextTree.ReplaceRegistry( 88515 ) }
      };

      table.AddRange( hops.Select( hop => ToRow( hop ) ) );
      // Each column's width is its longest cell across all rows; ToRow yields seven cells to match
      // the seven header cells, so every index exists. For example, cells of 1, 3 and 2 characters
      // make that column 3 wide.
      var widths = table[0].Select( ( column, index ) => table.Max( row => row[index].Length ) );

      // The last column is left unpadded so the widest host text sets no width, and TrimEnd drops
      // trailing separator space.
      lines.AddRange( table.Select( row => String.Join( ContextTree.ReplaceRegistry( 131611 ), row.Select( ( cell, index ) => ( index < row.Count - 1 ) ? cell.PadLeft( widths.ElementAt( index ) ) : cell ) ).TrimEnd() ) );

      return String.Join( Environment.NewLine, lines );
    }

    /// <summary>
    /// Resizes and reassigns hosts but does not recompute neighbour averages; that happens only in
    /// UpdateStats.
    /// </summary>
    public void UpdateRoute( int[] hostIDs )
    {
      var updated = new Dictionary<int, EmulatorSettings>();

      lock( hopsLock )
      {
        UpdateHops( hostIDs, updated );
      }

      if( HopsUpdated == null )
      {
        return;
      }
      else if( updated.Count > 0 )
      {
        HopsUpdated.Invoke( HopCount, updated, MaxLatency, isEmpty );
      }
    }

    /// <summary>
    /// An empty stats array returns before RouteHosts is applied, so a route change carried without
    /// stats is ignored here.
    /// </summary>
    public void UpdateStats( IRouteHostStats stats )
    {
      if( ( stats.Stats is null ) || ( stats.Stats.Length == 0 ) )
      {
        return;
      }

      var updated = new Dictionary<int, EmulatorSettings>();

      lock( hopsLock )
      {
        if( stats.RouteHosts != null )
        {
          UpdateHops( stats.RouteHosts, updated );
        }

        for( var i = 0; i < hops.Count; i++ )
        {
          var hop = hops[i];

          // A linear search matches stats to hops by host ID; hops without a stat keep their
          // values.
          var stat = stats.Stats.FirstOrDefault( s => hop.Host.HostID == s.HostID );
          if( stat is null )
          {
            continue;
          }

          var changed = hop.ReplaceRegistry( stat );

          if( changed )
          {
            updated[i] = hop;
          }
        }

        // Runs after every hop has its new stats, because it needs all the maxima and averages at
        // once.
        RecalculateHops( updated );
      }

      if( ( HopsUpdated != null ) && ( updated.Count > 0 ) )
      {
        HopsUpdated.Invoke( HopCount, updated, maxLatency, isEmpty );
      }
    }

    /// <summary>
    /// The first pass finds the largest Maximum and whether any hop has packets. NaN is never
    /// greater than the running value, and the start is 0, so all-NaN hops give 0. The second pass
    /// gives each hop the nearest usable hop on each side, meaning one with a non-NaN average and
    /// good packets, plus its distance. For hops 0–3 where hop 1 has a NaN average, hop 2's
    /// previous neighbour is hop 0 at distance 2.
    /// </summary>
    private void RecalculateHops( Dictionary<int, EmulatorSettings> updatedSettings )
    {
      float maximum = 0;
      var empty = true;

      foreach( var hop in hops )
      {
        if( hop.Maximum > maximum )
        {
          maximum = hop.Maximum;
        }

        if( hop.TotalPacketCount > 0 )
        {
          empty = false;
        }
      }

      maxLatency = maximum;
      isEmpty = empty;

      for( var i = 0; i < HopCount; i++ )
      {
        var previous = TemplateSet.addressHandle;

        for( var p = i - 1; p >= 0; p-- )
        {
          if( !Single.IsNaN( hops[p].Average ) && ( hops[p].GoodPacketCount > 0 ) )
          {
            previous = new ServerDesigner( i - p, hops[p].Average );
            break;
          }
        }

        var next = TemplateSet.addressHandle;

        for( var n = i + 1; n < HopCount; n++ )
        {
          if( Single.IsNaN( hops[n].Average ) || ( hops[n].GoodPacketCount <= 0 ) )
          {
            continue;
          }

          next = new ServerDesigner( n - i, hops[n].Average );
          break;
        }

        var changed = false;
        // Each update is a separate if, so all four calls run even after one reports a change.
        if( hops[i].ExitOptions( previous, next ) )
        {
          changed = true;
        }

        if( hops[i].ReplaceRegistry( maximum ) )
        {
          changed = true;
        }

        if( hops[i].ReplaceRegistry( empty ) )
        {
          changed = true;
        }

        // HostHasTimegraph is invoked for every hop while hopsLock is held.
        if( hops[i].JoinNode( HostHasTimegraph( hops[i].Host ) ) )
        {
          changed = true;
        }

        if( changed )
        {
          updatedSettings[i] = hops[i];
        }
      }
    }

    /// <summary>
    /// The caller must hold hopsLock. For five hops and three hosts, hops 4 and 5 are removed;
    /// removed hops never appear in updated, so listeners see the change only through the count
    /// argument.
    /// </summary>
    private void UpdateHops( int[] hostIDs, Dictionary<int, EmulatorSettings> updated )
    {

      var hosts = collector.GetHosts( hostIDs );

      while( HopCount > hosts.Length )
      {
        hops.RemoveAt( HopCount - 1 );
      }

      while( HopCount < hosts.Length )
      {
        var hop = HopCount;
        var settings = new EmulatorSettings( hop + 1 );
        settings.ReplaceRegistry();
        hops.Add( settings );
      }

      var target = GetTargetHost();

      for( ushort i = 0; i < HopCount; i++ )
      {
        var settings = hops[i];
        var host = hosts[i];
        settings.Collector = collector;

        // The target flag compares host references, and the hop number passed is the position plus
        // one.
        var changed = settings.ReplaceRegistry( i + 1, host == target, host );

        if( changed )
        {
          updated[i] = settings;
        }
      }

      // Pushes the values from the last recalculation to every hop, including new ones. The
      // results are ignored, so this step alone never reports a hop.
      foreach( var settings in hops )
      {
        settings.ReplaceRegistry( MaxLatency );
        settings.ReplaceRegistry( isEmpty );
      }
    }

    /// <summary>
    /// Only the first matching hop whose state actually changes is reported; a matching hop that
    /// does not change lets the search continue to later hops with the same ID.
    /// </summary>
    public void SetHostState( int hostID, bool value )
    {
      var updated = ToolbarEventArgs.addressHandle;

      lock( hopsLock )
      {
        for( var i = 0; i < hops.Count; i++ )
        {
          if( hops[i].Host.HostID != hostID )
          {
            continue;
          }
          else if( hops[i].ExitOptions( value ) )
          {
            updated = new Dictionary<int, EmulatorSettings> { { i, hops[i] } };
            break;
          }
        }
      }

      if( ( updated != null ) && ( HopsUpdated != null ) )
      {
        HopsUpdated( HopCount, updated, maxLatency, isEmpty );
      }
    }

    public void UpdateHostText( int hostID, string text, string detail )
    {
      var updated = ToolbarEventArgs.addressHandle;

      lock( hopsLock )
        for( var i = 0; i < hops.Count; i++ )
        {
          if( hops[i].Host.HostID != hostID )
          {
            continue;
          }
          else if( hops[i].OrderXmlFile( text, detail ) )
          {
            updated = new Dictionary<int, EmulatorSettings> { { i, hops[i] } };
            break;
          }
        }

      if( ( updated != null ) && ( HopsUpdated != null ) )
      {
        HopsUpdated( HopCount, updated, maxLatency, isEmpty );
      }
    }

    /// <summary>
    /// Hops are copied under the lock and HostHasTimegraph is called outside it, so the reported
    /// indexes refer to the snapshot.
    /// </summary>
    public void RefreshTimegraphs()
    {
      var updated = new Dictionary<int, EmulatorSettings>();
      var snapshot = default( List<EmulatorSettings> );

      lock( hopsLock )
      {
        snapshot = hops.ToList();
      }

      for( var i = 0; i < snapshot.Count; i++ )
      {
        var hop = snapshot[i];

        if( hop.JoinNode( HostHasTimegraph( hop.Host ) ) )
        {
          updated.Add( i, hop );
        }
      }

      if( ( updated.Count > 0 ) && ( HopsUpdated != null ) )
      {
        HopsUpdated( HopCount, updated, maxLatency, isEmpty );
      }
    }

    public void SelectHop( int index )
    {
      // The second argument is the one-based hop position.
      HostSelected( hops[index].Host, index + 1 );
    }

    /// <summary>
    /// Matches by host reference and returns 0 when no hop holds the host.
    /// </summary>
    public int GetHop( IHost host )
    {
      foreach( var hop in hops )
      {
        if( hop.Host != host )
        {
          continue;
        }

        return hop.Hop;
      }

      return 0;
    }

    public void QueueHostUpdate( int hostID, DateTime statDate, int[] route )
    {
      pendingUpdates[hostID] = new PendingUpdate
      {
        StatDate = statDate,
        Route = route
      };

      updateSignal.Set();
    }

    public void QueueFullUpdate( DateTime statDate )
    {
      // Host entries are dropped because the full query covers every host.
      pendingUpdates.Clear();
      pendingUpdates[-1] = new PendingUpdate
      {
        StatDate = statDate
      };

      updateSignal.Set();
    }

    /// <summary>
    /// Runs on the caller's thread. The worker may also wake from the signal, find the queue empty
    /// and loop.
    /// </summary>
    public void UpdateNow( DateTime statDate )
    {
      QueueFullUpdate( statDate );

      ProcessUpdates();
    }

    public void ProcessUpdates()
    {
      ProcessPending( shutdownSource.Token );
    }

    /// <summary>
    /// Keys are snapshotted and removed one at a time with TryRemove, so when the worker and
    /// UpdateNow race, each entry is handled by only one of them. A -1 key, or an unknown host with
    /// no route, switches to a full query and stops the scan, leaving later entries queued. An
    /// entry that fails the date check against latest still adds its host ID but contributes no
    /// date or route.
    /// </summary>
    private void ProcessPending( CancellationToken token )
    {
      if( collector == null )
      {
        return;
      }

      DateTime start;
      DateTime end;
      var hostIDs = new List<int>();
      var pending = pendingUpdates.ToArray();
      var latest = DateTime.MinValue;
      var fullUpdate = false;
      var route = StoreTable.addressHandle;

      for( var i = 0; i < pending.Length; i++ )
      {
        var hostID = pending[i].Key;

        if( pendingUpdates.TryRemove( hostID, out var update ) )
        {
          if( hostID == -1 )
          {
            fullUpdate = true;
            break;
          }

          hostIDs.Add( hostID );
          var hop = hops.FirstOrDefault( h => h.Host.HostID == hostID );

          if( ( hop == null ) && ( update.Route == null ) )
          {
            fullUpdate = true;
            break;
          }

          if( !ProjectContext.ReplaceRegistry( update.StatDate, latest ) )
          {
            continue;
          }

          latest = update.StatDate;

          if( update.Route != null )
          {
            route = update.Route;
          }
        }
      }

      end = page.bvr.BuildDomain;
      start = page.bvr.RebuildDatabase;

      var stats = SolutionInfo.addressHandle;

      if( fullUpdate )
      {
        stats = collector.GetTraceStats( start, end, ColDefs.StatDefs.eyk() );
      }
      else if( hostIDs.Count > 0 )
      {
        stats = collector.GetTraceStatsByHostIDs( hostIDs.ToArray(), start, end, ColDefs.StatDefs.eyk() );
      }

      // Checked after the query, so a cancellation during a slow collector call discards its
      // result.
      if( token.IsCancellationRequested )
      {
        return;
      }

      if( stats == null )
      {
        return;
      }

      stats.SetStatDefs( ColDefs.StatDefs );

      // Falls back to the route from the last accepted entry when the collector returned no route.
      if( stats.RouteHosts == null )
      {
        stats.RouteHosts = route;
      }

      UpdateStats( stats );
    }

    /// <summary>
    /// Each pass optionally pauses, waits for the signal, then exits if cancelled or the collector
    /// is closed, and skips when nothing is queued. OperationCanceledException ends the loop, while
    /// other exceptions go to Error and the loop continues.
    /// </summary>
    private void RunUpdates( CancellationTokenSource source )
    {
      ViewEditor.fbj( ContextTree.ReplaceRegistry( 88548 ) );

      // Never set, so WaitOne always runs the full StatUpdateDebounceWait. The pause lets several
      // queued updates merge into one query.
      var debounce = new ManualResetEvent( false );

      while( !source.IsCancellationRequested )
      {
        try
        {
          if( StatUpdateDebounceWait.Ticks > 0 )
          {
            if( !TimeRange.ReplaceRegistry )
            {
              debounce.WaitOne( StatUpdateDebounceWait );
            }
          }

          updateSignal.WaitOne();

          if( source.IsCancellationRequested )
          {
            break;
          }

          if( ( collector == null ) || ( pendingUpdates.Count == 0 ) )
          {
            continue;
          }

          var status = collector.GetStatus();

          if( status == CollectorStatus.Closed )
          {
            break;
          }

          ProcessPending( source.Token );
        }
        catch( System.OperationCanceledException )
        {
          break;
        }
        catch( Exception ex )
        {
          Error( ex );
        }
      }
    }

    public void Shutdown()
    {
      // Releases a worker blocked on the signal so it can reach its cancellation check.
      updateSignal.Set();
      shutdownSource.Cancel();
      workerSource?.Cancel();
    }

    private void RunWorker()
    {
      RunUpdates( workerSource );
    }

    private static int LabelWidth( List<String> row )
    {
      return row[0].Length;
    }

    /// <summary>
    /// Produces cells in the header's order, with NaN statistics shown as placeholder text instead
    /// of numbers.
    /// </summary>
    private static List<string> ToRow( EmulatorSettings hop )
    {
      var row = new List<string>
      {
        hop.Hop.ToString(),
        hop.TotalPacketCount.ToString(),
        Math.Round( hop.ReplaceRegistry ).ToString(),
        Single.IsNaN( hop.Minimum ) ? ContextTree.ReplaceRegistry( 2553 ) : hop.Minimum.ToString( ContextTree.ReplaceRegistry( 88599 ) ),
        Single.IsNaN( hop.Maximum ) ? ContextTree.ReplaceRegistry( 2553 ) : hop.Maximum.ToString( ContextTree.ReplaceRegistry( 88599 ) ),
        Single.IsNaN( hop.Average ) ? ContextTree.ReplaceRegistry( 2553 ) : hop.Average.ToString( ContextTree.ReplaceRegistry( 88599 ) ),
        string.Format( ContextTree.ReplaceRegistry( 88608 ), hop.Host.PreferredName, DeviceConverter.eyf( hop.Host.IPAddress ) )
      };

      return row;
    }

    #region Nested type: PendingUpdate

    /// <summary>
    /// A null Route means the entry carries no route information, and ProcessPending then keeps any
    /// route taken from another entry.
    /// </summary>
    public sealed class PendingUpdate
    {
      public DateTime StatDate { get; set; }

      public int[] Route { get; set; }
    }
    #endregion
  }
}
