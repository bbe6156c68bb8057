/*
 * Builds an editor around one host and one collector: the constructor creates its own
 * EmulatorSettings and fills it from the host, the flag and the collector's configuration name and
 * status. It then exposes the collector's ids through read-only properties and carries a GUID
 * string per instance.
 */
using System;
using System.Diagnostics;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
    public sealed class ServerEditor
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string uniqueId = Guid.NewGuid().ToString();

        public EmulatorSettings Settings;

        public IHost Host;

        public object Tag;

        public bool Flag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICollector addressHandle;

        public ServerEditor(IHost host, ICollector collector, bool flag)
        {
            // The collector is stored first; if it is null, the GetConfigurationName call below
            // throws.
            Collector = collector;
            Settings = new EmulatorSettings(0);
            Settings.Host = host;
            Settings.ReplaceRegistry(0, flag, host);
            Settings.Collector = collector;
            Settings.Client = collector.GetConfigurationName();
            Settings.Connections = collector.GetStatus();
            Host = host;
            Flag = flag;
        }

        public ICollector Collector
        {
            get
            {
                return addressHandle;
            }
            set
            {
                addressHandle = value;
            }
        }

        /// <summary>
        /// Reads the current Collector on every access, so it follows a later reassignment of
        /// Collector, while Settings.Collector keeps the constructor's collector.
        /// </summary>
        public string ReplaceRegistry
        {
            get
            {
                return Collector.CollectorId;
            }
        }

        public string JoinNode
        {
            get
            {
                return Collector.SessionID;
            }
        }

        public string UniqueID
        {
            get
            {
                return uniqueId;
            }
            private set
            {
                uniqueId = value;
            }
        }
    }
}
