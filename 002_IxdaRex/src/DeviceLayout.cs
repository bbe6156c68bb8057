/*
 * Pairs a collector with a host and an enabled flag, and fills an ActionInfo from them once, in
 * the constructor.
 */
using System;
using System.Diagnostics;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class DeviceLayout
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
    	string uniqueId = Guid.NewGuid().ToString();
        public ActionInfo Info;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ICollector managerMap;

        public DeviceLayout(Seldevel.Model.IHost host, Seldevel.Controller.ICollector collector, bool enabled)
		{
			Collector = collector;
            Info = new ActionInfo(0);
			Info.Host = host;

            bool configured = Info.UpdateHost(0, enabled, host);

			Info.Collector = collector;
            // The collector must be non-null because it is called here; the name and status are
            // read once and never refreshed.
            Info.ConfigName = collector.GetConfigurationName();
			Info.Status = collector.GetStatus();

			Host = host;
			Enabled = enabled;
		}

		public string IncreaseConfig
		{
			// Forwards to the current collector, so assigning a new Collector changes this value.
			get { return Collector.CollectorId; }
		}

		public string RebuildControl
		{
			get { return Collector.SessionID; }
		}

		public ICollector Collector
		{
			get
			{
				return managerMap;
			}
			set
			{
				managerMap = value;
			}
		}

		public string UniqueID
		{
			get { return uniqueId; }
			private set { uniqueId = value;}
		}

        public object Tag;
        public bool Enabled;
        public Seldevel.Model.IHost Host;
    }
}
