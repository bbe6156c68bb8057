using System;
using Remoting;
using Seldevel.Model;
using System.Linq;
using Seldevel.Controller;
using System.Collections.Generic;


namespace IxdaRex
{
	/// <summary>
	/// A summary keeps track of a set of hosts, each for a particular collector.
	/// </summary>
	[HasSurrogateType (typeof(Seldevel.Model.SummaryProxy))]
	public sealed class ConfigFactory : RemotableService, ISummary, IDisposable
	{
		/// <summary>
		/// Gets the hosts associated with the trace summary. This includes the Host and Collector associated with a host.
		/// This is a newed up list every time, operations on it will not affect the summary.
		/// </summary>
		/// <value>
		/// The hosts.
		/// </value>
		public ConfigFactory(TemplateTable a, bool b, IServerTransport c, string d, string e) : base(c, string.Empty, false)
		{
			collectorManager = a;
			IsAllTargets = b;
			summaryName = d;
			UniqueID = e;
			hostItems = new List<TemplateCollection>();
			// Dispose detaches this handler again.
			collectorManager.CollectionStatusEvent += new ProcessDesigner(CopyResource);
		}

		public List<ISummaryItem> Hosts
		{
			// The copy is made under the lock, so callers can enumerate it while other threads add
			// or remove hosts.
			get
			{
				lock (hostItems)
				{
					return hostItems.Cast<ISummaryItem>().ToList();
				}
			}
			set
			{
				// Hosts can only be changed through AddHost, CopyResource and RemoveHost, so the
				// setter always throws.
				throw new InvalidOperationException ();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ConfigFactory"/> is all targets.
		/// When set, the target host of a collector is added to the summary when the collector starts.
		/// </summary>
		/// <value>
		/// The is all targets.
		/// </value>
		public bool IsAllTargets { get; set; }

		/// <summary>
		/// Gets or sets the unique ID.
		/// </summary>
		/// <value>
		/// The unique ID.
		/// </value>
		public string UniqueID { get; set; }

		/// <summary>
		/// Gets or sets the database id.
		/// </summary>
		/// <value>
		/// The database identifier.
		/// </value>
		public int DbId { get; set; }

		/// <summary>
		/// Gets or sets the name of the trace summary.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		/// <remarks>
		/// When changed, the SummaryRenamed event will be triggered.
		/// </remarks>
		public string Name
		{
			get
			{
				return summaryName;
			}
			set
			{
				SetName(value);
			}
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="newName">New name.
		///</param>
		public void SetName(string newName)
		{
			// Assigning an unchanged name does not raise SummaryRenamed.
			if (summaryName != newName)
			{
				summaryName = newName;
				if (SummaryRenamed != null)
				{
					SummaryRenamed.Invoke(UniqueID, summaryName);
				}
			}
		}

		/// <summary>
		/// Gets or sets the configuration identifier.
		/// </summary>
		/// <value>
		/// The ID of the configuration.
		/// </value>
		public string ConfigurationID
		{
			get;
			set;
		}

		/// <summary>
		/// Sets the config identifier.
		/// </summary>
		/// <param name="configID">Config identifier.
		///</param>
		public void SetConfigID(string configID)
		{
			ConfigurationID = configID;
		}

		/// <summary>
		/// Subscribe to receive notification of a trace event.
		/// </summary>
		public event StubResolver TraceHopEvent;

		/// <summary>
		/// Subscribe to receive notification of a resolved host name.
		/// </summary>
		public event ConditionInvoker HostNameResolved;

		/// <summary>
		/// Subscribe to receive notification when a host is added to or removed from the summary, or when the collector of a host is paused or started.
		/// </summary>
		public event DriveResolver SummaryChanged;

		/// <summary>
		/// Subscribe to receive notification of a summary's rename.
		/// </summary>
		public event DiskList SummaryRenamed;

		/// <summary>
		/// Subscribe for notification of configuration changes.
		/// </summary>
		public event NodeSettings CollectorConfigurationChanged;

		/// <summary>
		/// Subscribe to collector status change.</summary>
		///
		public event DockingPaneManager CollectorStatusChanged;

		/// <summary>
		/// Subscribe to collector trace interval changes.
		/// </summary>
		public event DirectoryTree CollectorTraceIntervalChanged;

		/// <summary>
		/// Retrieve the specified collector/host pair. Returns null if the collector/host pair is not in this summary.
		/// </summary>
		/// <param name="collectorID">The id of the collector.
		/// </param>
		/// <param name="hostID">The id of the host.
		/// </param>
		public TemplateCollection CopyResource(string collectorID, int hostID)
		{
			lock (hostItems)
			{
				foreach (TemplateCollection current in hostItems)
				{
					// Collector IDs are compared through RegistrySerializer.IncreaseConfig, not
					// ==, here and in every lookup below.
					if (RegistrySerializer.IncreaseConfig(current.CollectorID, collectorID) && current.HostID == hostID)
					{
						return current;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds a hostID and collectorID pair to the Host collection.
		/// </summary>
		/// <remarks>
		/// Nothing is added if the collector or the host cannot be found.
		///</remarks>
		/// <param name="collectorID">The id of the collector to which the host belongs.
		/// </param>
		/// <param name="hostID">The id of the host.
		/// </param>
		public void AddHost(string collectorID, int hostID)
		{
			Seldevel.Controller.ICollector collectorByID = collectorManager.GetCollectorByID(collectorID);
			if (collectorByID != null)
			{
				IHost host = collectorByID.GetHost(hostID);
				if (host != null)
				{
					// The host is added with database id 0.
					CopyResource(collectorByID, host, 0);
				}
			}
		}

		/// <summary>
		/// Adds the collector/host pair to the collection.
		/// </summary>
		/// <remarks>
		/// If the pair is already present nothing happens.
		///</remarks>
		/// <param name="collector">The collector to which the host belongs.
		/// </param>
		/// <param name="host">The host to add.
		/// </param>
		/// <param name="dbId">The database identifier.
		/// </param>
		public void CopyResource(Seldevel.Controller.ICollector collector, Seldevel.Model.IHost host, int dbId = 0)
		{
			if (collector == null || host == null)
			{
				return;
			}
			TemplateCollection templateCollection;
			lock (hostItems)
			{
				// The duplicate check and the insert happen under one lock, so two threads cannot
				// add the same pair. The item goes into the list before its fields are filled in,
				// so it is briefly visible with default CollectorID and HostID.
				TemplateCollection templateCollection2 = hostItems.FirstOrDefault(item => RegistrySerializer.IncreaseConfig(item.CollectorID, collector.CollectorId) && item.HostID == host.HostID);
				if (templateCollection2 != null)
				{
					return;
				}
				templateCollection = new TemplateCollection();
				hostItems.Add(templateCollection);
			}
			templateCollection.HostEvents = collector.GetHostEvents(host.HostID);
			templateCollection.Collector = collector;
			templateCollection.CollectorID = collector.CollectorId;
			templateCollection.HostID = host.HostID;
			templateCollection.DbId = dbId;
			// The collector handlers are subscribed once for each host added, so one collector
			// with several hosts in this summary forwards each status, configuration and interval
			// event once per host.
			collector.StatusChanged += new ProcessDesigner(CopyResource);
			collector.ConfigurationChanged += new NodeSettings(CopyResource);
			collector.TraceIntervalChanged += new DirectoryTree(CopyResource);
			templateCollection.HostEvents.HostNameChanged += new ConditionInvoker(CopyResource);
			templateCollection.HostEvents.TraceHop += new StubResolver(CopyResource);
			if (SummaryChanged != null)
			{
				DeviceType deviceType = new DeviceType();
				deviceType.SummaryGuid = UniqueID;
				deviceType.ChangeType = SummaryChangeType.HostAdded;
				deviceType.CollectorID = collector.CollectorId;
				deviceType.HostID = host.HostID;
				SummaryChanged.Invoke(deviceType);
			}
		}

		/// <summary>
		/// Pass on the collector configuration changed event.
		/// </summary>
		/// <param name="configurationArgs">The argument containing the collector ID and the configuration change.
		/// </param>
		private void CopyResource(Seldevel.Controller.IConfigurationChangedArgs configurationArgs)
		{
			if (CollectorConfigurationChanged != null)
			{
				CollectorConfigurationChanged.Invoke(configurationArgs);
			}
		}

		/// <summary>
		/// Trigger the collector trace interval changed event.
		/// </summary>
		/// <param name="intervalArgs">The args containing the collector ID and interval value.
		/// </param>
		private void CopyResource(Seldevel.Controller.ITraceIntervalChangedArgs intervalArgs)
		{
			if (CollectorTraceIntervalChanged != null)
			{
				CollectorTraceIntervalChanged.Invoke(intervalArgs);
			}
		}

		/// <summary>
		/// Disposes this instance, unsubscribing from all collector and host events.
		/// </summary>
		public override void Dispose()
		{
			// The lock covers only the snapshot and the clear. Handlers are unsubscribed outside
			// it to avoid calling into collectors while the lock is held.
			collectorManager.CollectionStatusEvent -= new ProcessDesigner(CopyResource);
			IEnumerable<TemplateCollection> enumerable;
			lock (hostItems)
			{
				enumerable = hostItems.ToList<TemplateCollection>();
				hostItems.Clear();
			}
			foreach (TemplateCollection current in enumerable)
			{
				current.Collector.StatusChanged -= new ProcessDesigner(CopyResource);
				current.Collector.ConfigurationChanged -= new NodeSettings(CopyResource);
				current.Collector.TraceIntervalChanged -= new DirectoryTree(CopyResource);
				current.HostEvents.HostNameChanged -= new ConditionInvoker(CopyResource);
				current.HostEvents.TraceHop -= new StubResolver(CopyResource);
			}
			base.Dispose();
		}

		/// <summary>
		/// A message was received from the trace collector -- Trigger a hop event if subscribed.
		/// </summary>
		/// <param name="traceArgs">The args containing the collector ID and trace event.
		/// </param>
		private void CopyResource(Seldevel.Model.ITraceEventArgs traceArgs)
		{
			if (TraceHopEvent != null)
			{
				TraceHopEvent.Invoke(traceArgs);
			}
		}

		/// <summary>
		/// Pass on the hostname resolved event.
		/// </summary>
		/// <param name="resolutionArgs">The host resolution event args.
		/// </param>
		private void CopyResource(Seldevel.Model.IHostNameResolutionArgs resolutionArgs)
		{
			if (HostNameResolved != null)
			{
				HostNameResolved.Invoke(resolutionArgs);
			}
		}

		/// <summary>
		/// Handle the collector status change.
		/// </summary>
		/// <param name="statusArgs">
		/// The instance containing the event data.
		/// </param>
		private void CopyResource(Seldevel.Controller.ICollectorStatusEventArgs statusArgs)
		{
			// Closed removes every host of that collector, and each removal raises HostRemoved.
			// CollectorStatusChanged is not raised for Closed.
			if (statusArgs.Action == CollectorAction.Closed)
			{
				IEnumerable<TemplateCollection> enumerable;
				lock (hostItems)
				{
					// The list is snapshotted under the lock because the removal below takes the
					// same lock and changes the list.
					enumerable = hostItems.Where(item => RegistrySerializer.IncreaseConfig(item.CollectorID, statusArgs.CollectorID)).ToList<TemplateCollection>();
				}
				foreach (TemplateCollection current in enumerable)
				{
					if (RegistrySerializer.IncreaseConfig(current.CollectorID, statusArgs.CollectorID))
					{
						CopyResource((ISummaryItem)current);
					}
				}
			}
			else if (statusArgs.Action == CollectorAction.Paused)
			{
				IEnumerable<TemplateCollection> enumerable2;
				lock (hostItems)
				{
					enumerable2 = hostItems.Where(item => RegistrySerializer.IncreaseConfig(item.CollectorID, statusArgs.CollectorID)).ToList<TemplateCollection>();
				}
				foreach (TemplateCollection current2 in enumerable2)
				{
					CopyResource(SummaryChangeType.CollectorPaused, (ISummaryItem)current2);
				}
				if (CollectorStatusChanged != null)
				{
					CollectorStatusChanged.Invoke(statusArgs);
				}
			}
			else if (statusArgs.Action == CollectorAction.Started)
			{
				if (IsAllTargets)
				{
					// In all-targets mode, the collector's target host is added before the
					// snapshot, so that host also gets a CollectorStarted notification. A null
					// collector from GetCollectorByID would throw here.
					Seldevel.Controller.ICollector collectorByID = collectorManager.GetCollectorByID(statusArgs.CollectorID);
					CopyResource(collectorByID, collectorByID.TargetHost, 0);
				}
				IEnumerable<TemplateCollection> enumerable3;
				lock (hostItems)
				{
					enumerable3 = hostItems.Where(item => RegistrySerializer.IncreaseConfig(item.CollectorID, statusArgs.CollectorID)).ToList<TemplateCollection>();
				}
				foreach (TemplateCollection current3 in enumerable3)
				{
					CopyResource(SummaryChangeType.CollectorStarted, (ISummaryItem)current3);
				}
				if (CollectorStatusChanged != null)
				{
					CollectorStatusChanged.Invoke(statusArgs);
				}
			}
		}

		/// <summary>
		/// Trigger the SummaryChanged event on all subscribers
		/// </summary>
		/// <param name="changeType">
		/// </param>
		/// <param name="item">
		/// </param>
		private void CopyResource(SummaryChangeType changeType, ISummaryItem item)
		{
			DeviceType deviceType = new DeviceType();
			deviceType.ChangeType = changeType;
			deviceType.CollectorID = item.CollectorID;
			deviceType.HostID = item.HostID;
			deviceType.SummaryGuid = UniqueID;
			if (SummaryChanged != null)
			{
				SummaryChanged.Invoke(deviceType);
			}
		}

		/// <summary>
		/// Removes all hosts from session.
		/// </summary>
		/// <param name="sessionId">The session ID.
		/// </param>
		public void RemoveAllHostsFromSession(string sessionId)
		{
			// An unknown session is ignored.
			ToolboxStream session = collectorManager.EnableFunction(sessionId);
			if (session == null)
			{
				return;
			}
			IEnumerable<TemplateCollection> enumerable;
			lock (hostItems)
			{
				enumerable = hostItems.Where(item => RegistrySerializer.IncreaseConfig(item.CollectorID, session.CollectorId)).ToList<TemplateCollection>();
			}
			foreach (TemplateCollection current in enumerable)
			{
				CopyResource((ISummaryItem)current);
			}
		}

		/// <summary>
		/// Removes the host from the collection.
		/// </summary>
		/// <param name="collectorID">The collectorID of the host to remove.
		/// </param>
		/// <param name="hostID">The hostId of the host to remove.
		/// </param>
		public void RemoveHost(string collectorID, int hostID)
		{
			TemplateCollection templateCollection;
			lock (hostItems)
			{
				// The item is looked up under the lock but removed after it is released, so a
				// concurrent removal may already have taken it out. RemoveAll then finds nothing,
				// but HostRemoved is still raised.
				templateCollection = hostItems.FirstOrDefault(item => RegistrySerializer.IncreaseConfig(item.CollectorID, collectorID) && item.HostID == hostID);
			}
			if (templateCollection != null)
			{
				CopyResource((ISummaryItem)templateCollection);
			}
		}

		/// <summary>
		/// Removes the host from the collection.
		/// </summary>
		/// <param name="host">The host.
		/// </param>
		private void CopyResource(ISummaryItem host)
		{
			lock (hostItems)
			{
				// Only host events are unsubscribed here. The collector's status, configuration
				// and interval handlers stay attached until Dispose.
				hostItems.RemoveAll(item => RegistrySerializer.IncreaseConfig(item.CollectorID, host.CollectorID) && item.HostID == host.HostID);
			}
			ToolboxStream toolboxStream = collectorManager.CheckPlugin(host.CollectorID);
			if (toolboxStream != null)
			{
				Seldevel.Controller.IHostEvents hostEvents = toolboxStream.GetHostEvents(host.HostID);
				if (hostEvents != null)
				{
					hostEvents.HostNameChanged -= new ConditionInvoker(CopyResource);
					hostEvents.TraceHop -= new StubResolver(CopyResource);
				}
			}
			if (SummaryChanged != null)
			{
				DeviceType deviceType = new DeviceType();
				deviceType.ChangeType = SummaryChangeType.HostRemoved;
				deviceType.CollectorID = host.CollectorID;
				deviceType.HostID = host.HostID;
				deviceType.SummaryGuid = UniqueID;
				SummaryChanged.Invoke(deviceType);
			}
		}

		/// <summary>
		/// Determines whether any collector in the collection requires entire data aggregation.
		/// </summary>
		/// <returns>
		///<c>true</c> if any collector requires entire data aggregation; otherwise, <c>false</c>.
		/// </returns>
		public bool AnyRequireEntireDataAggregation()
		{
			bool result;
			lock (hostItems)
			{
				// Evaluated while holding the lock, so AspectAttribute.IncreaseConfig runs under
				// it for every item until one matches.
				result = hostItems.Any(item => AspectAttribute.IncreaseConfig(item.Collector).EntireDataAggregationRequired);
			}
			return result;
		}

		/// <summary>
		/// Gets or sets the contract identifier.
		/// </summary>
		/// <value>
		/// The contract identifier.
		/// </value>
		string ISummary.ContractID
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

		TemplateTable collectorManager;

		string summaryName;

		List<TemplateCollection> hostItems;
	}
}
