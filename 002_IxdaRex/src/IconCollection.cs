using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxdaRex
{
    /// <summary>
    /// Periodically runs the cleanup of all registered services while they are alive.
    /// </summary>
    public sealed class IconCollection
    {
        /// <summary>
        /// Volatile so the double-checked locking in Instance never hands out a partly built
        /// object.
        /// </summary>
        private static volatile IconCollection instance;

        /// <summary>
        /// Set only under syncRoot; ensures at most one cleanup thread runs at a time.
        /// </summary>
        private bool cleanupRunning;
        /// <summary>
        /// Weak references let registered services be collected; the collected ones are dropped
        /// during cleanup.
        /// </summary>
        private readonly List<WeakReference<AddinService>> services = new List<WeakReference<AddinService>>();
        private readonly object syncRoot = new object();

        private IconCollection()
        {
            CleanupFrequency = TimeSpan.FromMinutes(6);
        }

        private static object instanceLock = new object();

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static IconCollection Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new IconCollection();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the frequency of garbage collections.
        /// 6 minutes by default.
        /// </summary>
        /// <value>The cleanup frequency.</value>
        public TimeSpan CleanupFrequency { get; set; }

        /// <summary>
        /// Registers a service (held by a weak reference) whose cleanup is run periodically.
        /// When the service has been collected, it is removed from the list.
        /// </summary>
        /// <param name="weakReference">Weak reference.</param>
        public void Add(AddinService weakReference)
        {
            // Registration and the thread start share the lock, so a service added while the loop
            // is ending either is seen by the loop or starts a new thread.
            lock (syncRoot)
            {
                services.Add(new WeakReference<AddinService>(weakReference));
                if (!cleanupRunning)
                {
                    Thread thread = new Thread(Start);
                    // Background so the cleanup thread does not keep the process alive at exit.
                    thread.IsBackground = true;
                    thread.Start();
                    cleanupRunning = true;
                }
            }
        }

        private void Start()
        {
            ViewEditor.fbj(ContextTree.ReplaceRegistry(60870));
            while (true)
            {
                lock (syncRoot)
                {
                    // Forces a full blocking collection so unreferenced services are collected
                    // before their weak references are checked.
                    GC.Collect(2, GCCollectionMode.Forced, true);
                    // Dead references are gathered and removed after the loop, since a list cannot
                    // be changed while it is enumerated.
                    List<WeakReference<AddinService>> nullReferences = new List<WeakReference<AddinService>>();
                    foreach (WeakReference<AddinService> weakReference in services)
                    {
                        AddinService service;
                        if (weakReference.TryGetTarget(out service))
                        {
                            service.ReplaceRegistry();
                        }
                        else
                        {
                            nullReferences.Add(weakReference);
                        }
                    }
                    foreach (WeakReference<AddinService> weakReference in nullReferences)
                    {
                        services.Remove(weakReference);
                    }
                    // With no live services left the thread ends; the next Add starts a new one.
                    if (!services.Any())
                    {
                        break;
                    }
                }
                // Sleeps outside the lock, so Add is not blocked while waiting.
                Thread.Sleep(CleanupFrequency);
            }
            lock (syncRoot)
            {
                // Cleared under the lock so a concurrent Add sees the flag and the list
                // consistently.
                cleanupRunning = false;
            }
        }
    }
}
