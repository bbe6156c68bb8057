/*
 * Keeps a summary made of a lock-guarded list of StreamList entries, one for each collector and
 * host pair, and passes collector and host events on through its own events. Entries are added by
 * AddHost or by the adding AllocateOutline overload. That overload records the pair, subscribes to
 * the collector's and the host's events, and raises SummaryChanged with HostAdded. Entries are
 * removed by RemoveHost, by RemoveAllHostsFromSession, or when a collector reports Closed; each
 * removal goes through RemoveSummaryItem, which detaches the host handlers and raises HostRemoved.
 * Paused and Started statuses raise a SummaryChanged for each entry of that collector and then
 * forward the status. Lists are copied under the lock and events are raised after it is released.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;
using NLog;
using Remoting;

namespace IxdaRex
{
    /// <summary>
    /// Remotable implementation of ISummary; ContractID is routed to the RemotableService base
    /// through an explicit interface member at the end of the class.
    /// </summary>
    [HasSurrogateType(typeof(Seldevel.Model.SummaryProxy))]
    public sealed class DomainProvider : RemotableService, Seldevel.Model.ISummary
    {
        /// <summary>
        /// Collector registry; collectors are looked up by ID through GetCollectorByID and
        /// SearchDatabase, and by session through RegisterPartition, and its CollectionStatusEvent
        /// is detached in Dispose.
        /// </summary>
        private FileSet collectors;

        /// <summary>
        /// Friendly name.
        /// </summary>
        private string name;

        /// <summary>
        /// Collection of host event aggregators.
        /// </summary>
        private List<StreamList> hosts;
		/// <summary>
		/// Returns a new list copied under the lock, so later changes to the summary do not affect
		/// a list already handed out; assigning throws InvalidOperationException, leaving the add
		/// and remove methods as the only way to change entries.
		/// </summary>
		public List<Seldevel.Model.ISummaryItem> Hosts 
        {
            get {
                lock(hosts) {
                    return hosts.Cast<Seldevel.Model.ISummaryItem>().ToList();
                }
            }
            set {
                throw new InvalidOperationException();
            }
        }

		public bool IsAllTargets { get; set; }

        /// <summary>
        /// Remoting identifier.
        /// </summary>
		public string UniqueID { get; set; }

        /// <summary>
        /// Database identifier.
        /// </summary>
		public int DbId { get; set; }

		public string Name 
        {
			get {
				return name;
			}
            set {
				SetName(value);
			}
		}

		/// <summary>
		/// The name is stored and SummaryRenamed is raised with UniqueID and the new name only when
		/// StoreStack.OrderAssistant(name, newName) returns true; otherwise the call changes
		/// nothing. The Name setter also comes through here.
		/// </summary>
		public void SetName(string newName) 
        {
            if(StoreStack.OrderAssistant(name, newName)) {
    			name = newName;
                if(SummaryRenamed != null)
                    SummaryRenamed(UniqueID, name);
            }
		}

		public string ConfigurationID { get; set; }

		public void SetConfigID(string configID) {
            ConfigurationID = configID;
		}

        /// <summary>
        /// Occurs when a traceroute hop is determined.
        /// </summary>
        public event ActivatorProvider TraceHopEvent;

        /// <summary>
        /// Occurs when a host is resolved from a remote proxy to its IP address.
        /// </summary>
        public event AddinOptions HostNameResolved;

        /// <summary>
        /// Occurs when the target host on the collector changes.
        /// </summary>
        public event FileHelper TargetHostChanged;

        /// <summary>
        /// Add / Update / Remove new collector
        /// </summary>
        public event MenuItemCollection SummaryChanged;

        public event MenuItemInvoker SummaryRenamed;

        /// <summary>
        /// Raised when collector configuration changes and transmits that change.
        /// </summary>
        public event TemplateScope CollectorConfigurationChanged;

        /// <summary>
        /// Raised when collector running / etc status chnage strikes.
        /// </summary>
        public event PackageManager CollectorStatusChanged;

        /// <summary>
        /// Raised when collector tracing interval changes and transmits that change.
        /// </summary>
        public event StreamStack CollectorTraceIntervalChanged;

        /// <summary>
        /// Lookup only: returns the first entry whose CollectorID matches by
        /// ToolboxSite.OrderAssistant and whose HostID equals hostID, or null, and adds nothing
        /// despite sharing its name with the overload below that does add entries.
        /// </summary>
        public StreamList AllocateOutline(string collectorID, int hostID)
        {
            lock(hosts)
            {
                foreach (StreamList item in hosts)
                {
                    if (ToolboxSite.OrderAssistant(item.CollectorID, collectorID) && item.HostID == hostID)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the collector or the host cannot be found; otherwise adds the pair
        /// through the overload below with DbId 0.
        /// </summary>
        public void AddHost(string collectorID, int hostID)
        {
            var collector = collectors.GetCollectorByID(collectorID);
            if (collector != null)
            {
                var host = collector.GetHost(hostID);
                if (host != null)
                {
                    AllocateOutline(collector, host);
                }
            }
        }

        /// <summary>
        /// The duplicate check and the insert run inside one lock, so two concurrent calls for the
        /// same pair add only one entry. A null collector or host, or a pair already present,
        /// returns without attaching handlers or raising anything.
        /// </summary>
        public void AllocateOutline(ICollector collector, IHost host, int dbID = 0)
        {
            if (collector == null || host == null)
                return;

            StreamList item;
            lock (hosts)
            {
                // Check to make sure we don't already have this host registered.
                var existing = hosts.FirstOrDefault(h => ToolboxSite.OrderAssistant(h.CollectorID, collector.CollectorId)
                                                     && h.HostID == host.HostID);
                if (existing != null)
                    return;

                // Create a new host object, add the event handlers to the collector, and add the host object to the
                // host object list.
                item = new StreamList();

                hosts.Add(item);
            }

            // The entry's fields are filled in after the lock is released; the entry is already in
            // the list at this point.
            item.HostEvents = collector.GetHostEvents(host.HostID);

            // Assign properties of the new host object.
            item.Collector = collector;
            item.CollectorID = collector.CollectorId;
            item.HostID = host.HostID;
            item.DbId = dbID;

            collector.StatusChanged += OnCollectorStatusChanged;
            collector.TargetHostChanged += OnTargetHostChanged;
            collector.ConfigurationChanged += OnConfigurationChanged;
            collector.TraceIntervalChanged += OnTraceIntervalChanged;

            item.HostEvents.HostNameChanged += OnHostNameChanged;
            item.HostEvents.TraceHop += OnTraceHop;

            // Transmit change
            if (SummaryChanged != null)
            {
                var args = new AspectStack();
                args.SummaryGuid = UniqueID;
                args.ChangeType = SummaryChangeType.HostAdded;
                args.CollectorID = collector.CollectorId;
                args.HostID = host.HostID;
                SummaryChanged(args);
            }
        }

        /// <summary>
        /// Handles a change to a collector's configuration.
        /// </summary>
        private void OnConfigurationChanged(IConfigurationChangedArgs args)
        {
            if (CollectorConfigurationChanged != null)
                CollectorConfigurationChanged(args);
        }

        private void OnTraceIntervalChanged(ITraceIntervalChangedArgs args)
        {
            if (CollectorTraceIntervalChanged != null)
                CollectorTraceIntervalChanged(args);
        }

        /// <summary>
        /// The list is copied and cleared inside the lock, and the handlers are then detached from
        /// the copy outside it. After this, lookups and AnyRequireEntireDataAggregation see an
        /// empty summary, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            // Stop watching for collectors to be activated
            collectors.CollectionStatusEvent -= OnCollectorStatusChanged;

            // Unregister events on all ICollector objects.
            IEnumerable<StreamList> items;
            lock(hosts)
            {
                items = hosts.ToList();
                hosts.Clear();
            }

            foreach (var item in items)
            {
                item.Collector.StatusChanged -= OnCollectorStatusChanged;
                item.Collector.TargetHostChanged -= OnTargetHostChanged;
                item.Collector.ConfigurationChanged -= OnConfigurationChanged;
                item.Collector.TraceIntervalChanged -= OnTraceIntervalChanged;
                item.HostEvents.HostNameChanged -= OnHostNameChanged;
                item.HostEvents.TraceHop -= OnTraceHop;
            }

            base.Dispose();
        }

        private void OnTraceHop(ITraceEventArgs args)
        {
            if (TraceHopEvent != null)
                TraceHopEvent(args);
        }

        private void OnHostNameChanged(IHostNameResolutionArgs args)
        {
            if (HostNameResolved != null)
                HostNameResolved(args);
        }

        /// <summary>
        /// Three actions are handled: Closed, Paused and Started. Any other action is ignored.
        /// Closed removes that collector's entries, each raising HostRemoved, and does not raise
        /// CollectorStatusChanged.
        /// </summary>
        private void OnCollectorStatusChanged(ICollectorStatusEventArgs args)
        {
            if (args.Action == CollectorAction.Closed)
            {
                // This ICollector has been closed and is no longer accessible. Remove its hosts from the summary.
                IEnumerable<StreamList> items;
                lock (hosts)
                {
                    items = hosts.Where(h => ToolboxSite.OrderAssistant(h.CollectorID, args.CollectorID)).ToList();
                }

                foreach (StreamList item in items)
                {
                    if (ToolboxSite.OrderAssistant(item.CollectorID, args.CollectorID))
                        RemoveSummaryItem(item);
                }
            }
            else 
            {
            	// Entries stay in the list; each one gets a CollectorPaused notification, and then
            	// the raw status is forwarded.
            	if (args.Action == CollectorAction.Paused) // Paused
            	{
            	    // Hosts are not removed, but the event aggregator is told the change.
                    IEnumerable<StreamList> items;
            		lock(hosts)
                    {
                        items = hosts.Where(h => ToolboxSite.OrderAssistant(h.CollectorID, args.CollectorID)).ToList();
                    }

                    foreach (StreamList item in items)
                    {
                		RaiseSummaryChanged(SummaryChangeType.CollectorPaused, item);
                    }

                    if (CollectorStatusChanged != null)
                        CollectorStatusChanged(args);
            	}
            	else if(args.Action == CollectorAction.Started)// Started
            	{
            	    // The collector's target host is added before the entries are gathered, so the
            	    // new entry also receives CollectorStarted. For example, if host 5 is already
            	    // listed and the target host is 7, HostAdded is raised for 7, and then
            	    // CollectorStarted is raised for 5 and for 7. If the pair is already present,
            	    // nothing is added.
            	    if(IsAllTargets) 
                    {
                        var collector = collectors.GetCollectorByID(args.CollectorID);
            			AllocateOutline(collector, collector.TargetHost);
            		}

                	IEnumerable<StreamList> items;
            		lock(hosts)
                    {
                        items = hosts.Where(h => ToolboxSite.OrderAssistant(h.CollectorID, args.CollectorID)).ToList();
                    }

                    foreach (StreamList item in items)
                    {
                		RaiseSummaryChanged(SummaryChangeType.CollectorStarted, item);
                    }

                    if (CollectorStatusChanged != null)
                        CollectorStatusChanged(args);
            	}
            }
        }

        /// <summary>
        /// Handles a target host change
        /// </summary>
        private void OnTargetHostChanged(ITargetHostChangedArgs args)
        {
            if (TargetHostChanged != null)
                TargetHostChanged(args);
        }

        /// <summary>
        /// Builds the same argument shape that the add and remove paths use and raises
        /// SummaryChanged only when it has subscribers.
        /// </summary>
        private void RaiseSummaryChanged(SummaryChangeType changeType, ISummaryItem item)
        {
            var args = new AspectStack();
            args.ChangeType = changeType;
            args.CollectorID = item.CollectorID;
            args.HostID = item.HostID;
            args.SummaryGuid = UniqueID;

            if (SummaryChanged != null)
                SummaryChanged(args);
        }

        /// <summary>
        /// The session's collector comes from collectors.RegisterPartition; if it is null, nothing
        /// happens. The matching entries are copied under the lock and then removed one by one, so
        /// that each removal raises its own HostRemoved.
        /// </summary>
        public void RemoveAllHostsFromSession(string sessionId)
        {
            var sessionCollector = collectors.RegisterPartition(sessionId);
            if (sessionCollector != null)
            {
                IEnumerable<StreamList> items;
                lock (hosts)
                {
                    items = hosts.Where(h => ToolboxSite.OrderAssistant(h.CollectorID, sessionCollector.CollectorId)).ToList();
                }

                // Each of the removed items needs to be propagated.
                foreach (var it in items)
                {
                    RemoveSummaryItem(it);
                }
            }
        }

        /// <summary>
        /// Finds the entry under the lock and removes it outside the lock; an unknown pair does
        /// nothing.
        /// </summary>
        public void RemoveHost(string collectorID, int hostID)
        {
            StreamList item;
            lock (hosts)
            {
                item = hosts.FirstOrDefault(h => ToolboxSite.OrderAssistant(h.CollectorID, collectorID)
                                                  && h.HostID == hostID);
            }

            if (item != null)
                RemoveSummaryItem(item);
        }

        /// <summary>
        /// RemoveAll drops every entry for the pair, including any duplicates. HostRemoved is
        /// raised even if the list held no such entry. If SearchDatabase or GetHostEvents returns
        /// null, the host handlers are not detached.
        /// </summary>
        private void RemoveSummaryItem(ISummaryItem item)
        {
            lock (hosts)
            {
                hosts.RemoveAll(h => ToolboxSite.OrderAssistant(h.CollectorID, item.CollectorID) && h.HostID == item.HostID);
            }

            // Release collector event handlers.
            var collector = collectors.SearchDatabase(item.CollectorID);
            if (collector != null)
            {
                var hostEvents = collector.GetHostEvents(item.HostID);
                if (hostEvents != null)
                {
                    hostEvents.HostNameChanged -= OnHostNameChanged;
                    hostEvents.TraceHop -= OnTraceHop;
                }
            }

            // Propagate change.
            if (SummaryChanged != null)
            {
                var args = new AspectStack();
                args.ChangeType = SummaryChangeType.HostRemoved;
                args.CollectorID = item.CollectorID;
                args.HostID = item.HostID;
                args.SummaryGuid = UniqueID;
                SummaryChanged(args);
            }
        }

        /// <summary>
        /// Determines if any active collectors require entire data aggregation.
        /// </summary>
        public bool AnyRequireEntireDataAggregation()
        {
            // The lock is held while every collector is checked. The result is true if
            // TemplateSettings.OrderAssistant of any entry's collector reports
            // EntireDataAggregationRequired, and false for an empty summary.
            lock(hosts)
            {
                return hosts.Any(h => TemplateSettings.OrderAssistant(h.Collector).EntireDataAggregationRequired);
            }
        }

        /// <summary>
        /// Explicit ISummary member that reads and writes base.ContractID.
        /// </summary>
        string Seldevel.Model.ISummary.ContractID
        {
            get
            {
                return base.ContractID;
            }
            set
            {
                base.ContractID = value;
            }
        }
	}
}
