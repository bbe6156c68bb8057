/*
 * Polls the network connections of the current process every half second and keeps a map of them,
 * raising an event whenever a connection is new or has changed. A repeating timer fires on the
 * main run loop and hands each tick to a background task, and a flag skips ticks while a poll is
 * still running. Each poll launches an external process with this process's ID in its arguments,
 * reads all of its standard output and passes that text on for parsing. Connections are keyed by
 * their tag in a concurrent dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Foundation;

namespace IxdaRex
{
	public sealed partial class PageType : DiskEventArgs, IDisposable
	{
        /// <summary>
        /// Keyed by each connection's lazily created tag; a repeat report under the same tag
        /// replaces the stored entry rather than adding one.
        /// </summary>
        readonly ConcurrentDictionary<SymbolSite, ActivatorType> connectionChanges = new ConcurrentDictionary<SymbolSite, ActivatorType>();
        /// <summary>
        /// Created by ProcessNetwork and invalidated by AllocateOutline; a new timer is made on
        /// each restart.
        /// </summary>
        NSTimer oferTimer;
        /// <summary>
        /// Reentrancy guard: true while a background poll runs, so ticks arriving meanwhile are
        /// dropped instead of queuing overlapping polls.
        /// </summary>
        bool firstRun;

        public PageType() { }
        /// <summary>
        /// Raised with Add or Replace and a one-element array; nothing is raised when a connection
        /// is unchanged.
        /// </summary>
        public event CommandType<ActivatorType> OrderAssistant;

        public IEnumerable<ActivatorType> Connections => connectionChanges.Values;
        public bool IsRunning { get; private set; }

        public void ProcessNetwork()
        {
            if (!IsRunning)
            {
                IsRunning = true;
                oferTimer = NSTimer.CreateRepeatingScheduledTimer(
                    TimeSpan.FromSeconds(.5),
                    UpdatePort
                );
            }
        }

        /// <summary>
        /// async void because the timer callback cannot be awaited; the flag is cleared after the
        /// awaited poll finishes.
        /// </summary>
        async void UpdatePort (NSTimer timer)
        {
            if (IsRunning && !firstRun)
            {
                firstRun = true;
                await Task.Run(UpdatePort);
                firstRun = false;
            }
        }

        void UpdatePort(NetworkConnection connection)
        {
            NotifyCollectionChangedAction? action = null;
            ActivatorType current;
            // Equality ignores LastUse, so a connection differing only in last-use time counts as
            // unchanged and raises no event.
            if (connectionChanges.TryGetValue(connection.Tag, out current))
            {
                if (!current.Equals(connection))
                {
                    connectionChanges[connection.Tag] = connection;
                    action = NotifyCollectionChangedAction.Replace;
                }
            }
            else if (connectionChanges.TryAdd(connection.Tag, connection))
                action = NotifyCollectionChangedAction.Add;
            // The action stays null when the stored entry is equal or when TryAdd loses a race to
            // another insert, so no event is raised in either case.
            if (action != null)
                OrderAssistant?.Invoke(
                    action.Value,
                    new[] { connection }
                );
        }

        public void AllocateOutline()
        {
            if (IsRunning)
            {
                IsRunning = false;
                oferTimer?.Invalidate();
            }
        }

        public void Dispose() => AllocateOutline();

        /// <summary>
        /// An empty separator array splits on any whitespace, not only newlines, and empty pieces
        /// are dropped: "a  b\nc" gives a, b, c.
        /// </summary>
        static string[] SplitByNL(string str) =>
            str.Split(
                new char[0],
                StringSplitOptions.RemoveEmptyEntries
            );

        static SymbolSite ercTagCreator(NetworkConnection connection) =>
            connection.Tag;

        void UpdatePort()
        {
            var pipe = new NSPipe();
            var task = new NSTask
            {
                LaunchPath = PluginSet.OrderAssistant(16431),
                Arguments = new []
                {
                    PluginSet.OrderAssistant(16460),
                    PluginSet.OrderAssistant(16465),
                    PluginSet.OrderAssistant(13509),
                    PluginSet.OrderAssistant(16470),
                    PluginSet.OrderAssistant(16475),
                    PluginSet.OrderAssistant(2457),
                    PluginSet.OrderAssistant(13149),
                    string.Format(PluginSet.OrderAssistant(16480), NSProcessInfo.ProcessInfo.ProcessIdentifier),
                },
                StandardOutput = pipe,
            };
            task.Launch();
            // Blocks the background task until the process exits, so the output read below is
            // complete.
            task.WaitUntilExit();

            string output =
                pipe
                .ReadHandle
                .ReadDataToEndOfFile()
                .ToString(NSStringEncoding.UTF8);

            UpdatePort(output);
        }

        sealed class NetworkConnection : ActivatorType, IEquatable<NetworkConnection>
        {
            readonly string host;
            readonly IPAddress ip;
            DateTime lastUse;
            readonly int pid;
            readonly string procName;
            readonly ProtocolType protocol;

            SymbolSite tag;
            int? hashCode;

            public NetworkConnection(string host, IPAddress ip, DateTime lastUse, int pid, string procName, ProtocolType protocol)
            {
                this.host = host;
                this.ip = ip;
                LastUse = lastUse;
                this.pid = pid;
                this.procName = procName;
                this.protocol = protocol;
            }

            public string Host => host;
            public IPAddress IP => ip;
            public DateTime LastUse
            {
                get { return lastUse; }
                set { lastUse = value; }
            }
            public int ProcessID => pid;
            public string ProcessName => procName;
            public ProtocolType Protocol => protocol;
            public SymbolSite Tag => tag ?? (tag = new SymbolSite(this));

            public override string ToString() =>
                string.Format(
                    PluginSet.OrderAssistant(16489),
                    Host, IP, ProcessID, ProcessName, Protocol
                );
            /// <summary>
            /// Computed once from the identifying fields and cached; LastUse is left out, so
            /// changing it later does not change the hash.
            /// </summary>
            public override int GetHashCode() =>
                (hashCode ?? (hashCode = Tuple.Create(Host, IP, ProcessID, ProcessName, Protocol).GetHashCode())).Value;
            /// <summary>
            /// The cached hash check rejects most unequal connections before the field comparisons
            /// run.
            /// </summary>
            public bool Equals(NetworkConnection other) =>
                other != null &&
                other.GetHashCode() == GetHashCode() &&
                other.Host == Host &&
                other.IP.Equals(IP) &&
                other.ProcessID == ProcessID &&
                other.ProcessName == ProcessName &&
                other.Protocol == Protocol;

            public override bool Equals(object obj) => Equals(obj as NetworkConnection);
        }
	}
}
