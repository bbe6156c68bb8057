/*
 * Runs reverse DNS lookups through a shared worker pool, letting concurrent callers for the same
 * address share one pending task. Each started task is kept in pendingLookups only until a
 * continuation removes it on completion, so finished results are not cached. Lookup failures
 * return DomainSettings.managerMap instead of throwing.
 */
using System;

using System.Collections.Concurrent;
using System.Threading.Tasks;

using System.Net;

namespace IxdaRex
{
	public static class ActivityHelper
	{
		private static ConcurrentDictionary<IPAddress, Task<IPHostEntry>> pendingLookups = new ConcurrentDictionary<IPAddress, Task<IPHostEntry>>();
		private static TaskWorkerPool lookupLimiter = new TaskWorkerPool(BuilderResolver.IncreaseConfig(88662),35,TimeSpan.FromSeconds(5.0*5));
		private static object syncRoot = new object();

		public static Task<IPHostEntry> GetHostEntryAsync(IPAddress address)
		{
			Task<IPHostEntry> task;
            
			if (pendingLookups.TryGetValue(address, out task))
				return task;

			lock( syncRoot )
			{    
                task = lookupLimiter.Enqueue(() => LookUpHostEntry(address));
                
				// If a task for this address is already stored, the newly enqueued one is still
				// returned but is not shared with later callers.
				if(pendingLookups.TryAdd(address, task) )
				{
                    task.ContinueWith(completed =>
                    {
                        Task<IPHostEntry> removed;
                        pendingLookups.TryRemove(address, out removed);
                    });
				}

				return task;                    
            }
		}

		[System.Diagnostics.DebuggerStepThrough]
		private static IPHostEntry LookUpHostEntry(IPAddress address)
		{
			try
			{
				return Dns.GetHostEntryAsync(address).GetAwaiter().GetResult();
			}
			catch
			{
				return DomainSettings.managerMap;
			}
		}
	}
}
