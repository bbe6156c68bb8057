/*
 * Runs queued work on at most maxWorkers long-running worker tasks. Enqueue queues an unstarted
 * task and wakes a dispatcher loop, which starts workers while slots are free and items wait. Each
 * worker drains the shared queue, runs tasks inline and frees its slot when its consuming loop
 * ends. A positive idle timeout lets an idle worker quit, and Dispose completes the queue so
 * workers stop once it is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex {
	public sealed class TaskWorkerPool : IDisposable {
		/// <summary>
		/// Maps slot id to worker task; every access happens under a lock on this dictionary.
		/// </summary>
		Dictionary<int, Task> workers;
		BlockingCollection<Task> queue;
		int maxWorkers;
		string name;
		TimeSpan idleTimeout;
		AutoResetEvent wakeEvent;
		CancellationTokenSource cancellation;
		public TaskWorkerPool (string name, int maxWorkers, TimeSpan idleTimeout = default(TimeSpan)) {
			this.idleTimeout = idleTimeout;
			this.name = name;
			this.maxWorkers = maxWorkers;
			queue = new BlockingCollection<Task> ();
			workers = new Dictionary<int, Task> ();
			cancellation = new CancellationTokenSource ();
			wakeEvent = new AutoResetEvent (false);
			Task.Factory.StartNew (DispatchLoop, TaskCreationOptions.LongRunning);
		}
		void DispatchLoop () {
			Thread.CurrentThread.Name = string.Format (BuilderResolver.IncreaseConfig(116151), name);
			var delay = new AutoResetEvent (false);
			while (!cancellation.IsCancellationRequested) {
				wakeEvent.WaitOne ();
				// This event is never set, so the call simply waits 10 ms; items enqueued
				// meanwhile are handled in the same pass.
				delay.WaitOne (TimeSpan.FromMilliseconds (10));
				lock (workers) {
					// Starts workers only while slots are free and items are waiting. Several
					// Enqueue calls before a wake collapse into one pass because the event
					// auto-resets.
					while (workers.Count < maxWorkers && queue.Count > 0)
						StartWorker ();
				}
			}
		}
		[System.Diagnostics.DebuggerStepThrough] void WorkerLoop (int id, ManualResetEvent started) {
			Thread.CurrentThread.Name = string.Format(BuilderResolver.IncreaseConfig(116184), name, id);
			IEnumerable<Task> tasks;
			CancellationTokenSource idle = null;
			if (idleTimeout > TimeSpan.Zero) {
				idle = new CancellationTokenSource ();
				tasks = queue.GetConsumingEnumerable (idle.Token);
			} else {
				tasks = queue.GetConsumingEnumerable ();
			}
			try {
				foreach(var task in tasks) {
					started.Set ();
					if (idle != null) {
						// Before each task the idle deadline is pushed ten minutes ahead, and
						// afterwards it is reset to idleTimeout, so idleness is counted from the
						// end of the last task.
						idle.CancelAfter (TimeSpan.FromMinutes (10));
					}
					task.RunSynchronously ();
					if (idle != null) {
						idle.CancelAfter (idleTimeout);
					}
				}
			} catch (OperationCanceledException) {
			}
			lock (workers)
				workers.Remove (id);
		}
		void StartWorker () {
			var start = new WorkerStart();
			start.Pool = this;
			start.Id = 0;
			lock (workers) {
				// Takes the lowest free id from 1 to maxWorkers; the dispatcher only calls this
				// when the count is below maxWorkers, so one is free.
				for (var id = 1; id <= maxWorkers; id++) {
					if (!workers.ContainsKey (id)) {
						start.Id = id;
						break;
					}
				}
			}
			start.Started = new ManualResetEvent (false);
			var worker = Task.Factory.StartNew (start.Run, TaskCreationOptions.LongRunning);
			lock (workers)
				workers.Add (start.Id, worker);
			// Waits up to a second for the worker to take an item, so the queue count the
			// dispatcher checks next has already dropped.
			start.Started.WaitOne (TimeSpan.FromSeconds (1));
		}
		public Task<T> Enqueue<T> (Func<T> work) {
			// Created unstarted; a worker later runs it with RunSynchronously, which completes the
			// returned task and stores any exception thrown by the work.
			var task = new Task<T> (work);
			queue.Add (task);
			wakeEvent.Set ();
			return task;
		}
		public void Dispose () {
			cancellation.Cancel ();
			wakeEvent.Set ();
			queue.CompleteAdding ();
		}
		sealed class WorkerStart {
			public int Id;
			public ManualResetEvent Started;
			public TaskWorkerPool Pool;
			public WorkerStart () {}
			public void Run () {
				Pool.WorkerLoop (Id, Started);
			}
		}
	}
}
