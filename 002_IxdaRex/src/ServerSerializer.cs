using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex
{
    /// <summary>
    /// Asynchronous resolver for DNS names.
    /// </summary>
    public sealed partial class ServerSerializer : MenuLoader
    {
        #region Variables

        /// <summary>
        /// Collection of DNS names to resolve.
        /// </summary>
        private readonly IEnumerable<string> dnsNames;

        /// <summary>
        /// Collection of resolved DNS names.
        /// </summary>
        private readonly SelectionDesigner resolvedDnsNames;

        /// <summary>
        /// Timeout for DNS queries.
        /// </summary>
        private readonly TimeSpan timeout;

        /// <summary>
        /// User agent string used for HTTP requests.
        /// </summary>
        private readonly string userAgent;

        /// <summary>
        /// See <see cref="LastStatusMessage"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string lastStatusMessage;

        /// <summary>
        /// See <see cref="BatchTask"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Task batchTask;

        /// <summary>
        /// Cancellation source for the <see cref="BatchTask"/> task.
        /// </summary>
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Completion source for the <see cref="BatchTask"/> task.
        /// </summary>
        private readonly TaskCompletionSource<object> completionSource = new TaskCompletionSource<object>();

        /// <summary>
        /// List of handlers for the ReplaceRegistry
        /// event.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PageAttribute replaceRegistryHandlers;

        /// <summary>
        /// List of handlers for the JoinNode event.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DriveDesigner joinNodeHandlers;

        /// <summary>
        /// List of handlers for the ExitOptions
        /// event.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConfigInfo exitOptionsHandlers;

        /// <summary>
        /// List of handlers for the OrderXmlFile
        /// event.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ToolboxEditor orderXmlFileHandlers;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="IxdaRex.ServerSerializer"/> class.
        /// </summary>
        /// <param name="dnsNames">DNS names to resolve.</param>
        /// <param name="resolvedDnsNames">Collection of resolved DNS names.</param>
        /// <param name="timeout">Connection timeout, per host.</param>
        /// <param name="userAgent">User agent string used for HTTP requests.</param>
        public ServerSerializer(IEnumerable<string> dnsNames, SelectionDesigner resolvedDnsNames, TimeSpan timeout, string userAgent, CancellationTokenSource tokenSource)
        {
            this.dnsNames = dnsNames;
            this.resolvedDnsNames = resolvedDnsNames;
            this.timeout = timeout;
            this.userAgent = userAgent;
            this.tokenSource = tokenSource;
            // BatchTask is the completion source's task. It exists from construction and completes
            // only when ResolveAllAsync reaches SetResult, not when the task StartNew returns
            // finishes.
            this.BatchTask = this.completionSource.Task;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Invoked when the <see cref="IPAddress"/> of a DNS name has been determined.
        /// </summary>
        public event PageAttribute ReplaceRegistry
        {
            // Synchronized locks on this instance, so subscription changes are serialized. Each
            // change replaces the stored delegate rather than mutating it.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.replaceRegistryHandlers = (PageAttribute) Delegate.Combine(this.replaceRegistryHandlers, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.replaceRegistryHandlers = (PageAttribute) Delegate.Remove(this.replaceRegistryHandlers, value); }
        }

        /// <summary>
        /// Invoked when <see cref="LastStatusMessage"/> has changed.
        /// </summary>
        public event DriveDesigner JoinNode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.joinNodeHandlers = (DriveDesigner) Delegate.Combine(this.joinNodeHandlers, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.joinNodeHandlers = (DriveDesigner) Delegate.Remove(this.joinNodeHandlers, value); }
        }

        public event ConfigInfo ExitOptions
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.exitOptionsHandlers = (ConfigInfo) Delegate.Combine(this.exitOptionsHandlers, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.exitOptionsHandlers = (ConfigInfo) Delegate.Remove(this.exitOptionsHandlers, value); }
        }

        public event ToolboxEditor OrderXmlFile
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.orderXmlFileHandlers = (ToolboxEditor) Delegate.Combine(this.orderXmlFileHandlers, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.orderXmlFileHandlers = (ToolboxEditor) Delegate.Remove(this.orderXmlFileHandlers, value); }
        }

        #endregion

        #region Event propagation

        private void SetStatus(string status)
        {
            // The message is stored before handlers run, so a handler that reads LastStatusMessage
            // sees the new value.
            this.LastStatusMessage = status;

            // The handler is copied to a local so that a concurrent remove cannot null it between
            // the check and the call. Handlers run on the thread that reports the status.
            DriveDesigner handler = this.joinNodeHandlers;
            if (handler == null)
                return;

            handler(status);
        }

        #endregion

        #region IFileStatusOperation implementation

        /// <summary>
        /// Gets the number of host names to resolve.
        /// </summary>
        /// <value>The number of host names to resolve.</value>
        public int Count
        {
            get
            {
                // Count() is evaluated on each read. A lazily produced sequence is enumerated
                // again every time, while an ICollection<T> answers from its own Count.
                return this.dnsNames.Count();
            }
        }

        /// <summary>
        /// Gets the last status message.
        /// </summary>
        /// <value>
        /// A status message, or <c>null</c> if no status is available.
        /// </value>
        public string LastStatusMessage
        {
            get
            {
                return this.lastStatusMessage;
            }

            private set { this.lastStatusMessage = value; }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Gets the task which completes when all DNS names have been resolved.
        /// </summary>
        public Task BatchTask
        {
            get
            {
                return this.batchTask;
            }

            private set { this.batchTask = value; }
        }

        private sealed class ResolutionException : Exception
        {
            /// <summary>
            /// Private, so code outside this class cannot catch it by this type.
            /// </summary>
            public ResolutionException(string message, Exception inner) : base(message, inner)
            {
            }
        }

        private async Task ResolveAllAsync()
        {
            await this.BuildDomain(this.dnsNames);
            // Reached only if the awaited call finishes without throwing; otherwise BatchTask
            // stays incomplete. SetResult throws if called twice, so the operation must be started
            // only once per instance.
            this.completionSource.SetResult(null);
        }

        #endregion


        /// <summary>
        /// Starts the current operation.
        /// </summary>
        public void BuildDomain()
        {
            // Passing an async method to StartNew<Task> yields a Task<Task>. Its outer task
            // completes at the first await, not when resolution ends, so callers must wait on
            // BatchTask instead.
            var task = Task.Factory.StartNew<Task>(this.ResolveAllAsync);
        }
    }
}
