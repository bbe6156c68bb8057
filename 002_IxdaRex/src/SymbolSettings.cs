/*
 * Coordinates packet sending on three long-running loops started by the constructor. The scheduler
 * loop releases registered collectors in order of their When time, the send loop paces queued
 * packets to their generators one at a time, and the response loop hands generator replies to the
 * collector registered under each packet's CollectorId. The loops share lists and a queue under
 * separate locks and wake each other through ManualResetEventSlim signals. CheckPlugin cancels all
 * three and stops every cached generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public sealed class SymbolSettings : IDisposable
	{

        /// <summary>
        /// The action is handed to each generator that GetGenerator creates.
        /// </summary>
        public SymbolSettings(Action a)
		{
			_threadPrioritySetter = a;
            
            var DetectFramework = Task.Factory.StartNew(SendLoop, TaskCreationOptions.LongRunning);

			Task.Factory.StartNew(ProcessResponses, TaskCreationOptions.LongRunning);
			var scheduler = Task.Factory.StartNew(RunCollectorScheduler, TaskCreationOptions.LongRunning);
		}

		public event TemplateDesigner ThreadSafeException;

		/// <summary>
		/// Acts only while no packets are pending: it takes the earliest waitable once its When has
		/// passed, removes it, and gives it a packet spacing. It then sleeps until the next
		/// waitable is due or TimerBusy is set.
		/// </summary>
		private void RunCollectorScheduler()
		{
			Thread.CurrentThread.Name = "CollectorScheduler";

			while (!_loaderContext.IsCancellationRequested)
			{
				FormProvider due = null;
				long waitTicks = 0;
				long hopCount = 0;
				long shortestInterval = long.MaxValue;

				if (pendingPackets.Count == 0)
				{
					lock (_GroupInitForm)
					{
						long now = PluginProvider.IncreaseConfig();
						FormProvider first = _activeCollectorWaitables.FirstOrDefault();
						if (first != null && first.When <= now)
						{
							due = first;
							foreach (FormProvider w in _activeCollectorWaitables)
							{
								// Hop counts of every scheduled collector are summed, so spacing
								// shrinks as more collectors share the sender.
								hopCount += w.MostRecentHopCount;
								if (w.TraceInterval.Ticks < shortestInterval)
								{
									shortestInterval = w.TraceInterval.Ticks;
								}
							}
							_activeCollectorWaitables.Remove(first);
						}

						FormProvider next = _activeCollectorWaitables.FirstOrDefault();
						if (next != null)
						{
							waitTicks = next.When - now;
						}
					}

					if (due != null)
					{
						// Spread the collector's packets over its interval, bounded between 0.25 ms and 50 ms.
						long spacing = 500000L;
						if (hopCount > 0)
						{
							// Spacing is in ticks: a 1 s shortest interval (10,000,000) over 40
							// hops gives 250,000 (25 ms), while 10,000 hops would give 1,000,
							// raised to the 2,500 floor.
							spacing = Math.Max(Math.Min(shortestInterval / hopCount, spacing), 2500L);
						}
						due.IncreaseConfig(TimeSpan.FromTicks(spacing));
					}
				}

				// With no next waitable, waitTicks stays zero and the loop blocks until
				// IncreaseConfig or SendLoop sets TimerBusy.
				if (waitTicks != 0)
				{
					WaitForSchedule(TimeSpan.FromTicks(waitTicks));
				}
				else
				{
					WaitForSchedule();
				}
			}
		}

		private void WaitForSchedule()
		{
			TimerBusy.Wait();
			TimerBusy.Reset();
		}

		private void WaitForSchedule(TimeSpan timeout)
		{
			// A zero or negative timeout returns at once without resetting, so an overdue waitable
			// is picked up on the next pass.
			if (timeout.Ticks > 0)
			{
				bool signaled = TimerBusy.Wait(timeout);
				TimerBusy.Reset();
			}
		}

		/// <summary>
		/// Replaces any entry with the same CollectorID and keeps the list sorted by When, so the
		/// scheduler only needs to inspect the first item.
		/// </summary>
		public void IncreaseConfig(FormProvider waitable)
		{
			lock (_GroupInitForm)
			{
				// Remove a waitable from our list if it exists...
				RemoveCollectorWaitable(waitable.CollectorID);

				_activeCollectorWaitables.Add(waitable);
				_activeCollectorWaitables.Sort(CompareByWhen);

				TimerBusy.Set();
			}

			// Send an interrupt to cancel our wait until we have adjusted ahead of our collector's wait.
			TimerBusy.Set();
		}

		public void RebuildControl(string collectorId)
		{
			RemoveCollectorWaitable(collectorId);
		}

		/// <summary>
		/// Removes at most the first matching entry; an unknown ID is ignored.
		/// </summary>
		private void RemoveCollectorWaitable(string collectorId)
		{
			lock (_GroupInitForm)
			{
				// Remove matching waitables...
				FormProvider waitable = null;
				foreach (FormProvider w in _activeCollectorWaitables)
				{
					if (string.Equals(w.CollectorID, collectorId))
					{
						waitable = w;
						break;
					}
				}
				if (waitable != null)
				{
					_activeCollectorWaitables.Remove(waitable);
				}
			}
		}

		/// <summary>
		/// Sets every event so none of the three loops stays blocked, cancels the token they poll,
		/// then stops each cached generator, ignoring any exception it throws.
		/// </summary>
		public void CheckPlugin()
		{
			_allDone.Set();
			_loaderContext.Cancel();
			_untravelledControl.Set();
			TimerBusy.Set();
			foreach (var generator in _generatorList) 
			{	
				try 
				{
					generator.Value.Stop();
				} catch {}
			}
		}

		public void Dispose()
		{
			CheckPlugin();
		}

        /// <summary>
        /// Static generator descriptions shared by all instances; GetGenerator looks them up by ID.
        /// </summary>
        public static List<PacketGenInfo> ctu = new List<PacketGenInfo>();

        private Action _threadPrioritySetter;
        private List<PacketInformation> pendingPackets = new List<PacketInformation>();
        private object _pendingLock = new object();
        /// <summary>
        /// Generators created so far, keyed by packet type ID, each subscribed to this instance's
        /// response and exception handlers.
        /// </summary>
        private Dictionary<string, IPacketGenerator> _generatorList = new Dictionary<string, IPacketGenerator>();

        private readonly ManualResetEventSlim _untravelledControl = new ManualResetEventSlim(false);

        private readonly CancellationTokenSource _loaderContext = new CancellationTokenSource();

		/// <summary>
		/// Reply targets keyed by collector ID; replies for IDs not present are dropped.
		/// </summary>
		private ConcurrentDictionary<string, XmlFileInfo> BufManager = new ConcurrentDictionary<string, XmlFileInfo>();
		private readonly Queue<PacketInformation> _workload = new Queue<PacketInformation>();
		private ManualResetEventSlim _allDone = new ManualResetEventSlim(false);

		private List<FormProvider> _activeCollectorWaitables = new List<FormProvider>();
		private object _GroupInitForm = new object();

		/// <summary>
		/// The last send's timestamp and that packet's TimeToSend in ticks; SendLoop sends again
		/// only once their sum has passed.
		/// </summary>
		private long _lastUnitsSent;
		private long _lastPauseCount;
		private ManualResetEventSlim TimerBusy = new ManualResetEventSlim(false);

		/// <summary>
		/// The queue is drained under the lock and callbacks run outside it, so generators can keep
		/// enqueueing meanwhile. A throwing callback is reported through ThreadSafeException, and
		/// the rest of the batch still runs.
		/// </summary>
		private void ProcessResponses()
		{
			Thread.CurrentThread.Name = "IncreaseConfig";

			try
			{
				List<PacketInformation> tmp = new List<PacketInformation>();
				while (!_loaderContext.IsCancellationRequested)
				{
					_allDone.Wait();
					_allDone.Reset();

					lock (_workload)
					{
						while (_workload.Count > 0)
						{
							tmp.Add(_workload.Dequeue());
						}
					}

					foreach (var packet in tmp)
					{
						try
						{
							if (BufManager.TryGetValue(packet.CollectorId, out var waitable))
							{
								waitable.PacketResponseCallback(packet);
							}
						}
						catch (Exception exception)
						{
							ThreadSafeException?.Invoke(exception);
						}
					}
					tmp.Clear();
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Handler for each generator's OnPacketResponse event; it only enqueues and signals,
		/// leaving the work to ProcessResponses.
		/// </summary>
		private void OnPacketResponse(object sender, PacketInformation px)
		{
			lock (_workload)
			{
				_workload.Enqueue(px);
			}
			_allDone.Set();
		}


        public void IncreaseConfig(params PacketInformation[] txInfo)
		{
			lock (_pendingLock)
			{
				pendingPackets.AddRange(txInfo);
				_untravelledControl.Set();
			}
		}

        /// <summary>
        /// Puts packets ahead of everything already pending, keeping their given order.
        /// </summary>
        public void RebuildControl(params PacketInformation[] txInfo)
		{
			lock (_pendingLock)
			{
				pendingPackets.InsertRange(0, txInfo);
				_untravelledControl.Set();
			}
		}

		public void IncreaseConfig(string id, XmlFileInfo waitable)
		{
			// A second registration for the same ID throws.
			if (!BufManager.TryAdd(id, waitable))
			{
				throw new ArgumentException("A collector waitable already exists for the supplied ID.");
			}
		}

		/// <summary>
		/// An ID that was never registered is ignored; it throws only if removal failed while the
		/// key is still present.
		/// </summary>
		public void CopyResource(string id)
		{
			if (!BufManager.TryRemove(id, out var w))
			{
				if (BufManager.ContainsKey(id))
				{
					throw new Exception("Failed to remove waitable from CollectorWaitables dictionary, but a waitable with that ID still exists.");
				}
			}
		}

		/// <summary>
		/// Creates a generator on first use from the matching ctu entry and caches it; an ID with
		/// no entry throws ArgumentException. EnsureStarted runs on every call.
		/// </summary>
		private IPacketGenerator GetGenerator(string packetGenId)
		{
			IPacketGenerator gen;

			if (!_generatorList.TryGetValue(packetGenId, out gen))
			{
				var info = ctu.FirstOrDefault(p => p.ID == packetGenId);
				if (info != null)
				{
					gen = info.CreateGenerator(info);

					gen.ThreadPrioritySetter = _threadPrioritySetter;

					gen.OnPacketResponse += OnPacketResponse;
					gen.ContextException += OnThreadSafeException;

					_generatorList.Add(packetGenId, gen);
				}
			}

			if (gen != null)
			{
				gen.EnsureStarted();
				return gen;
			}

			throw new ArgumentException($"Packet Generator does not exist: {packetGenId}");
		}

		/// <summary>
		/// Creates a packet generator based off of PacketGenRaw, which can send TCP,
		/// UDP, and ICMP packets to specific ports.
		/// </summary>
		/// <returns>The raw generator.</returns>
		public TemplateHelper dzp()
		{
			IPacketGenerator gen;
			// The raw description is added to ctu only when this instance has no raw generator
			// yet, after which GetGenerator can also find it by ID.
			if (!_generatorList.TryGetValue("SeldevelPg.Raw", out gen))
			{
				var info = new PacketGenInfo
				{
					ID = "SeldevelPg.Raw",
					Name = "Seldevel PG Raw",
					CreateGenerator = CreateRawGenerator,
					CreateSettings = CreateRawSettings,
				};

				ctu.Add(info);
				gen = info.CreateGenerator(info);

				gen.OnPacketResponse += OnPacketResponse;
				gen.ContextException += OnThreadSafeException;

				_generatorList.Add("SeldevelPg.Raw", gen);
			}
			gen.EnsureStarted();
			return (TemplateHelper)gen;
		}


		/// <summary>
		/// Each pass sends at most one packet. Under the lock it checks pacing and takes the head
		/// of the list unless that packet's generator is over-scheduled; the send itself happens
		/// outside the lock.
		/// </summary>
		private void SendLoop()
		{
			Thread.CurrentThread.Name = "IncreaseConfig";

			PacketInformation tx = null;
			long nowTimestamp, timeToWait;
			bool allSent;
			bool isOverScheduled = false;
			ManualResetEventSlim hold = new ManualResetEventSlim(false);


			while (true)
			{
				if (_loaderContext.IsCancellationRequested) return;

				lock (_pendingLock)
				{
					nowTimestamp = PluginProvider.IncreaseConfig();
					if (_lastUnitsSent + _lastPauseCount <= nowTimestamp)
					{
						// Find the next matching packet to send...
						// NOTE: We do not loop here because if there is no next matching packet in our list,
						// we could remove a matching packet and increase our usage count incorrectly.
						// This method should only be pulling from the top of our list, as it should be 
						// ensured that our orders are sorted by time to send.
						if (pendingPackets.Count > 0)
						{
							tx = pendingPackets[0];
							IPacketGenerator gen = GetGenerator(tx.PacketTypeID);
							// The packet stays at the head, so nothing behind it is sent until
							// this generator catches up.
							if (gen.IsOverScheduled)
							{
								if (!isOverScheduled)
								{
									// We are now over-scheduled...
									isOverScheduled = true;
								}
								tx = null;
							}
							else
							{
								if (isOverScheduled)
								{
									// Finally back in order sending packets...
									isOverScheduled = false;
								}
								pendingPackets.RemoveAt(0);
							}
						}

						// Are we all sent?
						if (pendingPackets.Count == 0)
						{
                            // An empty list lets RunCollectorScheduler release the next collector.
                            TimerBusy.Set();
						}
					}
					allSent = pendingPackets.Count == 0;
				}

				if (tx != null)
				{
					try
					{
						// A missing GeneratorSettings is reported through ThreadSafeException
						// instead of stopping the loop.
						if (tx.GeneratorSettings == null)
						{
							throw new Exception(string.Format("{0} cannot be null", nameof(tx.GeneratorSettings)));
						}

						var gen = GetGenerator(tx.PacketTypeID);
						gen.EnsureStarted();
						gen.SendPackets(new[] { tx });
						gen.PacketsSent++;
						_lastUnitsSent = nowTimestamp;
						_lastPauseCount = tx.TimeToSend.Ticks;
					}
					catch (Exception ex)
					{
						// We should not interrupt the xpg!
						ThreadSafeException?.Invoke(ex);
					}
					// Reset the tx to null in case we get a wake up signal.
					tx = null;
				}

				// A TimeToSend of 1 ms (10,000 ticks), sent at T and checked at T+3,000, gives
				// 7,000 ticks to wait; a new-packet signal ends the wait early.
				timeToWait = _lastUnitsSent + _lastPauseCount - nowTimestamp;
				if (isOverScheduled)
				{
                    hold.Wait(TimeSpan.FromMilliseconds(1));
				}
				else if (timeToWait > 0)
				{
                    bool pulse = _untravelledControl.Wait(TimeSpan.FromTicks(timeToWait));
					_untravelledControl.Reset();
				}
				else if (allSent)
				{
					// Blocks until packets are queued or CheckPlugin wakes it; with packets left
					// and pacing passed, the loop continues at once.
					_untravelledControl.Wait();
					_untravelledControl.Reset();
				}
			}
		}

		

		/// <summary>
		/// An exception tagged with a registered collector ID goes to that collector; one with no
		/// ID or an unregistered ID raises ThreadSafeException.
		/// </summary>
		private void OnThreadSafeException(Exception e, string cid)
		{
			if (cid == null)
			{
				if (ThreadSafeException != null)
				{
					ThreadSafeException(e);
				}
			}
			else if (BufManager.TryGetValue(cid, out var waitable))
			{
				waitable.EngineContextExceptionCallback(e);
			}
			else
			{
				ThreadSafeException?.Invoke(e);
			}
		}

        /// <summary>
        /// Sorts ascending by When, so the earliest waitable comes first.
        /// </summary>
        private static int CompareByWhen(FormProvider a, FormProvider b)
        {
            return a.When.CompareTo(b.When);
        }

        private static IPacketGenerator CreateRawGenerator(PacketGenInfo a)
        {
            return new TemplateHelper();
        }

        private static IPacketGeneratorSettings CreateRawSettings(PacketGenInfo pgi)
        {
            return new TreeNodeSettings();
        }
    }
}
