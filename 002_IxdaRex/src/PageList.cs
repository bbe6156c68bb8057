using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    /// <summary>
    /// Base class for a trace view model.
    /// </summary>
    public abstract class PageList : IDisposable
    {
        /// <summary>
        /// Display settings.
        /// </summary>
        public Seldevel.Settings.DisplaySettings bvo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Seldevel.Settings.GeneralSettings generalSettings;
        /// <summary>
        /// Indicates whether the data grid should scroll to the last data added.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isLiveScrolling;
        /// <summary>
        /// Synchronizer.
        /// </summary>
        public readonly QueueSerializer bvr;
        /// <summary>
        /// Reference to main controller.
        /// </summary>
        protected Seldevel.Controller.IPingServer bvs;
        /// <summary>
        /// List of handlers for the BuildDomain
        /// event.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DialogSet buildDomainHandlers;
        /// <summary>
        /// List of columns in the data grid.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MethodSite colDefs;
        /// <summary>
        /// Global set of columns which are enabled by default.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MethodSite defaultColDefs;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="IxdaRex.PageList"/> class.
        /// </summary>
        public PageList(Seldevel.Controller.IPingServer pingServer, Seldevel.Settings.DisplaySettings displaySettings, Seldevel.Settings.GeneralSettings generalSettings)
        {
            // The synchronizer is created per instance and is never reassigned, because the field
            // is readonly.
            this.bvs = pingServer;
            this.bvr = new QueueSerializer();
            // Live scrolling starts on. Its setter is private, so only this class can change it.
            this.IsLiveScrolling = true;
            this.bvo = displaySettings;
            this.GeneralSettings = generalSettings;
        }

        /// <summary>
        /// Gets or sets the general settings.
        /// </summary>
        /// <value>The general settings.</value>
        public Seldevel.Settings.GeneralSettings GeneralSettings
        {
            get
            {
                return this.generalSettings;
            }

            set
            {
                this.generalSettings = value;
            }
        }

        /// <summary>
        /// Indicates whether the data grid should scroll to the last data added.
        /// </summary>
        public bool IsLiveScrolling
        {
            get
            {
                return this.isLiveScrolling;
            }

            private set
            {
                this.isLiveScrolling = value;
            }
        }

        #endregion

        #region Event management

        /// <summary>
        /// Invoked when an unhandled exception occurs in a
        /// thread processing trace results.
        /// </summary>
        public event DialogSet BuildDomain
        {
            // Synchronized locks on this instance, so concurrent add and remove calls are
            // serialized. Combine and Remove return new delegates, so the field is replaced, never
            // mutated in place.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.buildDomainHandlers = (DialogSet) Delegate.Combine(this.buildDomainHandlers, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.buildDomainHandlers = (DialogSet) Delegate.Remove(this.buildDomainHandlers, value); }
        }

        #endregion

        #region Column management

        /// <summary>
        /// List of columns displayed in the trace view.
        /// </summary>
        public MethodSite ColDefs
        {
            get
            {
                return this.colDefs;
            }

            // Only derived classes assign the column lists. Both are null until they do.
            protected set
            {
                this.colDefs = value;
            }
        }

        /// <summary>
        /// Default columns, as configured.
        /// </summary>
        public MethodSite DefaultColDefs
        {
            get
            {
                return this.defaultColDefs;
            }

            protected set
            {
                this.defaultColDefs = value;
            }
        }

        #endregion

        #region Property management

        /// <summary>
        /// Raises the <see cref="BuildDomain"/> event.
        /// </summary>
        protected void RaiseBuildDomain(Exception exception)
        {
            // The handler is copied to a local so that a remove running between the null check and
            // the call cannot leave it null.
            DialogSet handler = this.buildDomainHandlers;
            if (handler != null)
            {
                // Handlers run on the thread that calls this method. An exception thrown by a
                // handler propagates to that caller.
                handler(exception);
            }
        }

        #endregion

        #region IDispose implementation

        /// <summary>
        /// Releases all resources used by this <see cref="IxdaRex.PageList"/> object.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the stream of network traces.
        /// </summary>
        /// <value>The trace collection.</value>
        public abstract StreamManager TgvmCollection { get; protected set; }

        #endregion

        #region API

        #region File management

        public abstract string ReplaceRegistry();

        /// <summary>
        /// Selects the trace configuration by name.
        /// </summary>
        /// <param name="configID">Name of the configuration, or <c>null</c> to select the default configuration.</param>
        public abstract void SetConfiguration(string configID);

        #endregion

        /// <summary>
        /// Gets the trace interval.
        /// </summary>
        /// <returns>The trace interval.</returns>
        public abstract TimeSpan JoinNode();

        /// <summary>
        /// Sets the trace interval.
        /// </summary>
        /// <param name="interval">Trace interval.</param>
        public abstract void SetTraceInterval(TimeSpan interval);
        #endregion
    }
}
