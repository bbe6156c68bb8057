/*
 * Coordinates several network discovery scans, each switched on or off through one of four
 * ContextDesigner entries, and merges their results per IP address. ReplaceRegistry() starts a
 * run: it creates a cancellation source and a fresh DiskInvoker, relays the invoker's PreQueued
 * notifications, then launches one background task per enabled protocol plus one task that runs
 * every time. Every discovered host passes through DiskInvoker, which either creates a DriveLoader
 * for a new address or updates the stored one, and raises PreQueued with the entry's list index.
 * JoinNode() cancels the run and clears the collected entries, and Dispose does the same. Task
 * failures other than cancellation, disposal and socket errors surface through Warning.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using SsdpRadar;
using System.Threading.Tasks.Dataflow;
using Seldevel.NetworkDiscovery;

namespace IxdaRex {
	public sealed partial class AspectEventArgs<A, T1, T2> : IDisposable where A : ImageStack, new () where T1 : AspectContext, new () where T2 : PluginAttribute, new ()
	{                                                       
		public readonly ContextDesigner addressHandle = new ContextDesigner(StringConstants.PROTO_SUBNET_SCAN_NAME, StringConstants.PROTO_SUBNET_SCAN_DESC);
		public readonly ContextDesigner idHeader = new ContextDesigner(StringConstants.PROTO_MDNS_NAME, StringConstants.PROTO_MDNS_DESC);
		public readonly ContextDesigner optionsInitialized = new ContextDesigner(StringConstants.PROTO_SSDP_NAME, StringConstants.PROTO_SSDP_DESC);
		public readonly ContextDesigner containerCount = new ContextDesigner(StringConstants.PROTO_ARP_NAME, StringConstants.PROTO_ARP_DESC);
		/// <summary>
		/// Filled by the constructor with the four protocol entries in a fixed order; the enabled
		/// check in ReplaceRegistry() runs over this array.
		/// </summary>
		public readonly ContextDesigner[] Protocols = null;

		public event Action<Exception> Warning;
		public event Action<ContextDesigner> ProtocolStateChanged;
		public event Action StatusChanged;

		public bool IsRunning { get; private set; }

		public AspectEventArgs()
		{
			Protocols = new ContextDesigner[] 
			{
				this.addressHandle,
				this.idHeader,
				this.optionsInitialized,
				this.containerCount
			};
			// All is used as a loop here: the lambda always returns true, so every entry gets
			// subscribed and its state changes are relayed through ProtocolStateChanged.
			Protocols.All((a) => {
				JoinNode(a); return true;
			});
		}

		public event PaneProvider PreQueued;
		OuiManuf.AddressMatcher _macAddressMatcher = null;
		public OuiManuf.AddressMatcher MacAddressMatcher { get { return _macAddressMatcher; } set { _macAddressMatcher = value; } }

		static readonly IPAddress BroadcastAddress = IPAddress.Parse("239.255.255.250");
		static readonly IPAddress BroadcastAddress2 = IPAddress.Parse("224.0.0.251");
        
		void ReplaceRegistry(ContextDesigner a) => ProtocolStateChanged?.Invoke(a);
		void ReplaceRegistry(PartitionQueue a, DriveLoader b, int c) => PreQueued?.Invoke(a, b, c);

		void JoinNode(ContextDesigner a) => a.AspectStateChanged += ReplaceRegistry;

		/// <summary>
		/// Stops any active run and does nothing when none is running.
		/// </summary>
		public void Dispose() => JoinNode();

		public void ReplaceRegistry()
        {
			// A second start while running is ignored, so only one token source and one
			// DiskInvoker exist at a time.
			if (IsRunning) return;

			// With every protocol disabled, a warning is raised and IsRunning stays false.
			if (Protocols.All((a)=>!a.IsEnabled)) {
				Warning?.Invoke(new Exception(StringConstants.WARNING_AT_LEAST_ONE));
				return;
			}
			
			IsRunning = true;
			tokenSource = new CancellationTokenSource();
			_DiskInvoker = new DiskInvoker();
			// Subscribed before the scans are launched, so results from the first scan already
			// reach PreQueued.
			_DiskInvoker.PreQueued += this.ReplaceRegistry;
			this.ReplaceRegistry(this._DiskInvoker, tokenSource.Token);
			StatusChanged?.Invoke();
		}
		
		/// <summary>
		/// Keeps discovered hosts in a list plus an address-to-index map; the index is what
		/// PreQueued reports, so it stays fixed for an entry until the next clear.
		/// </summary>
		sealed class DiskInvoker
		{
			public event PaneProvider PreQueued;
			public void ReplaceRegistry(IPAddress a, Func<DriveLoader> b, Func<DriveLoader, bool> c)
			{
				var d = default(DriveLoader);
				var e = -1;
				var f = PartitionQueue.addressHandle;
				var h = default(bool?);

				// For a known address, the stored entry is passed to the update callback and the
				// event is raised with PartitionQueue.addressHandle. For a new address, the
				// factory's result is appended at index Count (for example 3 when three hosts are
				// known) and reported with PartitionQueue.idHeader. A null factory result stores
				// and reports nothing.
				if (ActiveServicesIndex.TryGetValue(a, out e)) {
					d = ActiveServices[e];
					h = c?.Invoke(d);
					if (h ?? false) {
						f = PartitionQueue.addressHandle;
					}
				} else {
					e = ActiveServices.Count;
					d = b?.Invoke();
					if (d != null) {
						f = PartitionQueue.idHeader;
						ActiveServices.Add(d);
						ActiveServicesIndex.Add(a, e);
					}
				}

				if (d != null) {
					this.PreQueued?.Invoke(f, d, e);
				}
			}

            public void ReplaceRegistry()
            {
				ActiveServicesIndex.Clear();
				ActiveServices.Clear();
			}

            readonly List<DriveLoader> ActiveServices;
			readonly Dictionary<IPAddress, int> ActiveServicesIndex;

			public DiskInvoker()
			{
				this.ActiveServices = new List<DriveLoader>();
                this.ActiveServicesIndex = new Dictionary<IPAddress,int>();
			}
		}
		CancellationTokenSource tokenSource = null;
		DiskInvoker _DiskInvoker = null;

		public void JoinNode()
		{
			if (!IsRunning)
				return;
			
			IsRunning = false;
			// Errors from Cancel are swallowed so the rest of the teardown still runs: the invoker
			// is unsubscribed and emptied, and StatusChanged fires.
			try {
				tokenSource.Cancel();
			}
            catch
			{
			}
			tokenSource = null;
			_DiskInvoker.PreQueued -= this.ReplaceRegistry;
			_DiskInvoker.ReplaceRegistry();
            _DiskInvoker = null;
			StatusChanged?.Invoke();
		}

		void ReplaceRegistry(DiskInvoker a, CancellationToken b)
		{
			// The task from JoinNode(a, b) is started on every run; the other four start only for
			// enabled protocols.
			var t = JoinNode(a, b);
			this.ReplaceRegistry(t);
			if (this.addressHandle.IsEnabled) {
				var t2 = this.BuildDomain(a, b);
				this.ReplaceRegistry(t2);
			}
			if (this.idHeader.IsEnabled) {
				var t3 = this.OrderXmlFile(a, b);
				this.ReplaceRegistry(t3);
			}
			if (this.optionsInitialized.IsEnabled) {
				var t4 = this.ExitOptions(a, b);
				this.ReplaceRegistry(t4);
			}
			if (this.containerCount.IsEnabled) {
				var t5 = this.ScanArpAsync(a, b);
				this.ReplaceRegistry(t5);
			}
		}

		/// <summary>
		/// Observes each scan task without blocking: cancellation, disposed-object and socket
		/// errors end a scan silently, and any other exception goes to Warning.
		/// </summary>
		async void ReplaceRegistry(Task a)
		{
			try
			{
				await a;
			}
            catch (OperationCanceledException)
			{
			}
            catch (ObjectDisposedException)
            {
            }
			catch (SocketException)
			{
			} 
			catch (Exception ex)
			{
				this.Warning?.Invoke(ex);
			}
		}

		async Task ExitOptions(DiskInvoker a, CancellationToken b)
		{
			// Completes as canceled when the token fires, so the WhenAny below stops waiting on
			// the stream at once.
			var tcs = new TaskCompletionSource<object>();
			b.Register(() => {
				tcs.TrySetCanceled();
			});
			while (!b.IsCancellationRequested) {
				// A new device stream is opened on each pass; when it completes, the inner loop
				// breaks and the pass repeats after a one-second pause.
				var _act = SsdpRadar.FinderService.StreamDevices(5, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(6500), b);

				while (!b.IsCancellationRequested) {
					var readyTask = _act.OutputAvailableAsync();
					var completedTask = await Task.WhenAny(readyTask, tcs.Task);
					if (completedTask == tcs.Task)
						return;

					if (!await readyTask)
						break;

					var d = await _act.ReceiveAsync();
					// Falls back to the Server value when no friendly name is available.
					string displayName = d.Info?.FriendlyName ?? d.Server;
					a.ReplaceRegistry(d.RemoteEndPoint, () => {
						var dl = new DriveLoader(d.RemoteEndPoint);
						dl.OnTestResultUpdate = new string[]
						{
							this.optionsInitialized.Name
						};
						dl.NetworkServiceName = new string[]
						{
							displayName
						};

						return dl;
					},
					(dl) => {
						// Adds this protocol's name and the display name only if they are missing,
						// and returns whether anything changed.
						bool didUpdate = false;

						if (!dl.OnTestResultUpdate.Contains(this.optionsInitialized.Name)) {
							dl.OnTestResultUpdate = dl.OnTestResultUpdate.Concat(new string[]
							{
								this.optionsInitialized.Name
							}).ToArray();
							didUpdate = true;
						}

						if (dl.NetworkServiceName == null) {
							dl.NetworkServiceName = new string[]
							{
								displayName
							};
							didUpdate = true;
						} else if (!dl.NetworkServiceName.Contains(displayName)) {
							dl.NetworkServiceName = dl.NetworkServiceName.Concat(new string[]
							{
								displayName
							}).ToArray();
							didUpdate = true;
						}

						return didUpdate;
					});
					if (b.IsCancellationRequested) break;
				}
				if (b.IsCancellationRequested) break;
				await Task.Delay(1000);
			}
		}

		async Task BuildDomain(DiskInvoker a, CancellationToken b)
		{
			var tcs = new TaskCompletionSource<object>();
			b.Register(() =>
			{
				tcs.TrySetCanceled();
			});
			while (!b.IsCancellationRequested)
			{
				// Follows the same streaming pattern as ExitOptions, fed by the TemplateList
				// results for A.
				var bb = TemplateList.ReplaceRegistry<A>(b);

				while (!b.IsCancellationRequested)
				{
					var readyTask = bb.OutputAvailableAsync();
					var completedTask = await Task.WhenAny(new Task[]
					{
						readyTask,
						tcs.Task
					});
					if (completedTask == tcs.Task)
						return;

					if (!(await readyTask))
						break;
					var t = await bb.ReceiveAsync();
					// Timed-out replies are dropped without touching the registry.
					if (!t.DidTimeout) {
						// Latency is kept in milliseconds to two decimals, so 12.3456 ms becomes
						// 12.35.
						var latencyf = (float)Math.Round(t.Latency.TotalMilliseconds, 2);
						a.ReplaceRegistry(t.ReplyAddress, () => {
							var dl = new DriveLoader(t.ReplyAddress);
							dl.NetworkLatency = latencyf;
							dl.OnTestResultUpdate = new string[]
							{
							this.addressHandle.Name
							};

							return dl;
						},
						(dl) =>{
							if (!dl.OnTestResultUpdate.Contains(this.addressHandle.Name)) {
								dl.OnTestResultUpdate = dl.OnTestResultUpdate.Concat(new string[]
								{
							this.addressHandle.Name
								}).ToArray();
							}
								// The latest latency always overwrites the stored one, and the
								// callback always returns true.
								dl.NetworkLatency = latencyf;

								return true;
						});
					}
					if (b.IsCancellationRequested)
						break;
				}
				if (b.IsCancellationRequested)
					break;
				await Task.Delay(1000);
			}
		}
	}
}
