/*
 * Abstract window controller that builds an AppKit window with a titlebar accessory controller and
 * a content view controller, then wires control-panel, table and window events to virtual hooks
 * that subclasses override. Setup happens in the protected DisablePlugin(MemoryCollection), which
 * must run after ViewModel is assigned because it reads GraphTemporals, ColDefs, DefaultColDefs,
 * TgvmCollection and CopyResource from it. Several accessors reach through
 * Window.ContentViewController, so they work only once setup has assigned it. The string and
 * ControlService overloads edit the host list held in ComponentEditor.PlatformSettings and write
 * it back, while the Notified event keeps its handlers in managerMap and is raised by the
 * parameterless DisablePlugin. Teardown goes through ProcessTextFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Foundation;
using AppKit;
using IxdaRex.Mac;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex
{
    // IxdaRex's main window - lots of setting and table stuff
    public abstract class PackageFactory : NSWindowController
    {
        /// <summary>
        /// Backing delegate for Notified; it is null while no handler is attached, which the
        /// parameterless DisablePlugin checks before invoking it.
        /// </summary>
        private Action<PackageFactory> managerMap;

        /// <summary>
        /// Passed to both the titlebar controller and the content view controller during setup, so
        /// both receive the same reference.
        /// </summary>
        public readonly DisplaySettings ano = DisplaySettings.GetDefaults();

        public abstract WindowState EnableFunction();

        /// <summary>
        /// Subclass hook that LoadToolbox calls last, after ConnectBookmark has refreshed the
        /// config combo box.
        /// </summary>
        public abstract void IncreaseConfig();

        #region Accessors
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ViewFactory titlebarController;
        /// <summary>
        /// Assigned during setup; the control panel controller is taken from it right after
        /// construction.
        /// </summary>
        protected ViewFactory TitlebarViewController
        {
            get { return titlebarController; }
            set { titlebarController = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MenuItemDictionary controlPanel;
        public MenuItemDictionary ControlPanelController
        { 
            get { return controlPanel; }
            set { controlPanel = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ActionSite viewModel;
        /// <summary>
        /// Must be assigned before setup or LoadToolbox, because the accessors below and several
        /// methods read it without a null check.
        /// </summary>
        protected ActionSite ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        protected PluginStack TgvmCollection
        {
            get { return ViewModel.TgvmCollection; }
        }

        protected AddinFactory GraphTemporals
        {
            get { return ViewModel.dhi; }
        }

        protected TextFileType ColDefs
        {
            get { return ViewModel.ColDefs; }
        }

        protected TextFileType DefaultColDefs
        {
            get { return ViewModel.DefaultColDefs; }
        }

        /// <summary>
        /// Hides the base Window with a typed version; the getter casts, so it throws
        /// InvalidCastException if a window of another type was assigned to the base property.
        /// </summary>
        public new NodeSite Window
        {
            get { return (NodeSite)base.Window; }
            set { base.Window = value; }
        }

        public MemoryEventArgs ContentViewController
        {
            get { return Window.ContentViewController; }
        }

        public event Action<PackageFactory> Notified
        {
            add
            {
                // Each pass combines the snapshot with the new handler and installs the result
                // only if managerMap still equals that snapshot; if another thread changed it, the
                // loop retries with the fresh value, so concurrent subscribers are not lost.
                var ability = managerMap;
                Action<PackageFactory> previousHandler;
                do
                {
                    previousHandler = ability;
                    ability = System.Threading.Interlocked.CompareExchange(ref managerMap, StoreInvoker.IncreaseConfig(Delegate.Combine(previousHandler, value)), ability);
                } while (ability != previousHandler);
            }

            remove
            {
                var ability = managerMap;
                Action<PackageFactory> previousHandler;
                do
                {
                    previousHandler = ability;
                    // Same retry loop as add, built with Delegate.Remove instead of
                    // Delegate.Combine.
                    ability = System.Threading.Interlocked.CompareExchange(ref managerMap, StoreInvoker.IncreaseConfig(Delegate.Remove(previousHandler, value)), ability);
                } while (ability != previousHandler);
            }
        }

        public MethodCollection TableView
        {
            // Reaches through the content view controller's trace grid, so it is usable only after
            // setup.
            get { return Window.ContentViewController.TraceGridController.IncreaseConfig.TableView; }
        }

        public SymbolScope TimeGraphHolder
        {
            get { return Window.ContentViewController.TimeGraphHolderController; }
        }

        public StoreStream TimeGraphView
        {
            get { return Window.ContentViewController.TimeGraphHolderController.ContainerView; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates nothing; the window and controllers are built by the protected setup overload.
        /// </summary>
        public PackageFactory () : base ()
		{
		}

        protected void DisablePlugin(MemoryCollection collection)
        {
            // Window and delegate come first so the close handler can be attached; the titlebar
            // controller must exist before ConnectBookmark reads its combo box, and the content
            // view controller must be assigned before TableView and cfg are read.
            Window = new NodeSite();
            Window.Delegate = new LineSettings();
            Window.Delegate.RebuildControl += DisposeToolbox;
            TitlebarViewController = new ViewFactory(collection, ano, GraphTemporals);
            ControlPanelController = TitlebarViewController.ControlPanelController;
            ControlPanelController.TargetTextChanged += BatchBuildMenuItem;
            ControlPanelController.RunButtonClicked += CloseTextFile;
            ControlPanelController.StyleSettingsChanged += ViewMenuItem;
            ControlPanelController.TraceIntervalChanged += CheckPlugin;
            ControlPanelController.CaptureSelectionChanged += PublishReference;
            ControlPanelController.PlayButtonController.Menu.NewTarget.IncreaseConfig += DisablePlugin;
            ControlPanelController.PlayButtonController.Menu.ResetRestart.IncreaseConfig += ConnectBookmark;
            ControlPanelController.TargetTextBoxController.SuggestionsRequested += SortWindow;
            ControlPanelController.TargetTextBoxController.SuggestionCommand += DisablePlugin;
            ConnectBookmark();
            Window.AddTitlebarAccessoryViewController(TitlebarViewController);
            Window.ContentViewController = new MemoryEventArgs(collection, ano, ColDefs, DefaultColDefs, TgvmCollection);
            ControlPanelController.AlertPanelVisibilityController.VisibilityChanged += ConnectBookmark;
            var cfg = Window.ContentViewController;
            // Appends PrintOptions to the existing TimeGraphShownChanged delegate instead of
            // replacing it, so handlers already on the content controller keep running; showing or
            // hiding the time graph then re-runs window constraints and layout.
            cfg.TimeGraphShownChanged = TreeNodeQueue.IncreaseConfig(Delegate.Combine(cfg.TimeGraphShownChanged, (Action)PrintOptions));
            TableView.ReloadTitleBottom += ConnectBookmark;
            TableView.ClickOnState += DisablePlugin;
            cfg.View.FileDropped += RebuildControl;
            // Lays out the content view once everything is wired, then initialises the control
            // panel and passes it ViewModel.CopyResource().
            cfg.View.Layout();
            ControlPanelController.IncreaseConfig();
            ControlPanelController.IncreaseConfig(ViewModel.CopyResource());
        }

        public virtual void LoadToolbox()
        {
            // Does nothing when the view model returns null; if the client configuration lookup
            // for that value returns null, the view model is switched to the default config ID
            // before the combo box refresh and the subclass hook.
            if (ViewModel.IncreaseConfig() != null)
            {
                var svrCfg = ComponentEditor.SettingStorage.GetClientConfiguration(ViewModel.IncreaseConfig());
                if (svrCfg == null)
                {
                    ViewModel.RebuildControl(ComponentEditor.PingServer.GetDefaultConfigID());
                }
                ConnectBookmark();
                IncreaseConfig();
            }
        }

        /// <summary>
        /// Raises Notified with this controller as the argument; with no subscribers the call does
        /// nothing.
        /// </summary>
        protected void DisablePlugin()
        {
            if (managerMap is null)
            {
            }
            else
            {
                managerMap.Invoke(this);
            }
        }

        public void ConnectBookmark()
        {
            // Fills the config combo box from ViewModel.IncreaseConfig(); setup and LoadToolbox
            // call it directly.
            ControlPanelController.ConfigComboBox.IncreaseConfig(ViewModel.IncreaseConfig());            
        }

        protected void ViewMenuItem()
        {
            // Attached to StyleSettingsChanged: the table redraws its latency display and the time
            // graph view is rebuilt.
            TableView.RefreshLatencyDisplay();
            TimeGraphView.RebuildControl();
        }

        protected void SortWindow()
        {
            // Attached to SuggestionsRequested; offers the stored host list as suggestions.
            var srvrs = ComponentEditor.PlatformSettings.IncreaseConfig;
            ControlPanelController.TargetTextBoxController.SetSuggestions(srvrs);
        }

        protected void DisablePlugin(string host)
        {
            // Matching is case-insensitive under the invariant culture, and FindIndex removes only
            // the first match: with ["alpha", "Beta"] and host "BETA", index 1 is removed, leaving
            // ["alpha"]. If nothing matches, the list is neither changed nor saved.
            Predicate<string> predicate = value =>
            {
                return value.Equals(host, StringComparison.InvariantCultureIgnoreCase);
            };
            var srvrs = ComponentEditor.PlatformSettings.IncreaseConfig;
            var index = srvrs.FindIndex(predicate);
            if(index > -1)
            {
                srvrs.RemoveAt(index);
                ControlPanelController.TargetTextBoxController.SetSuggestions(srvrs);
                ComponentEditor.PlatformSettings.IncreaseConfig = srvrs;
                ComponentEditor.ViewMenuItem();
            }
        }

        protected void DisablePlugin(ControlService host)
        {
            // Moves the host to the front: a case-insensitive match is removed first, then
            // host.RebuildControl is inserted at index 0. With ["a", "b", "c"] and "B", the list
            // becomes ["a", "c"] and then ["B", "a", "c"]; the inserted entry keeps the casing it
            // came with.
            Predicate<string> predicate = value =>
            {
                return value.Equals(host.RebuildControl, StringComparison.InvariantCultureIgnoreCase);
            };
            var srvrs = ComponentEditor.PlatformSettings.IncreaseConfig;
            var index = srvrs.FindIndex(predicate);
            if (index > -1)
            {
                srvrs.RemoveAt(index);
            }
            srvrs.Insert(0, host.RebuildControl);
            ComponentEditor.PlatformSettings.IncreaseConfig = srvrs;
            ComponentEditor.ViewMenuItem();
        }

        /// <summary>
        /// Adds a new data set (starts a new trace). This method
        /// cannot be overridden.
        /// </summary>
        /// 
        /// <param name="target">the data to add.</param>
        protected void DisablePlugin(ActionInfo target)
        {
            // When DeployCommand rejects the host nothing happens; otherwise the host is toggled
            // with the collector's ID.
            if (DeployCommand(target.Host))
            {
                ExtractBitmap(target.Host, target.Collector.CollectorId);
            }
        }

        /// <summary>
        /// Edits an existing data set (restarts an existing trace).
        /// </summary>
        /// 
        /// <param name="target">the data to edit.</param>
        protected void ConnectBookmark(ActionInfo target)
        {
            // Same check and toggle as the ActionInfo overload of DisablePlugin.
            if (DeployCommand(target.Host))
            {
                ExtractBitmap(target.Host, target.Collector.CollectorId);
            }
        }

        /// <summary>
        /// Default behaviour toggles the host in TgvmCollection under the given collector ID;
        /// subclasses may replace it.
        /// </summary>
        protected virtual void ExtractBitmap(IHost host, string data)
        {
            TgvmCollection.ToggleHost(host, data);
        }

        /// <summary>
        /// Default check accepts any host for which IsEmpty() returns false.
        /// </summary>
        protected virtual bool DeployCommand(IHost args)
        {
            if (args.IsEmpty())
            {
                return false;
            }
            return true;
        }

        protected void ExitPane()
        {
            // Reached through the (object, EventArgs) handler, which reports any exception instead
            // of letting it escape.
            ComponentEditor.dsd();
        }

        /// <summary>
        /// Empty hook attached to TargetTextChanged in setup.
        /// </summary>
        protected virtual void BatchBuildMenuItem(string data)
        {
        }

        /// <summary>
        /// Empty hook attached to RunButtonClicked in setup.
        /// </summary>
        protected virtual void CloseTextFile()
        {
        }

        protected virtual void CheckPlugin()
        {
            // Attached to TraceIntervalChanged; pushes the panel's current interval into the view
            // model.
            ViewModel.EnableFunction(ControlPanelController.TraceInterval);
        }

        protected virtual void PublishReference(TextFileList data)
        {
            // Attached to CaptureSelectionChanged; switches the view model to the selected config
            // ID.
            ViewModel.RebuildControl(data.ConfigID);
        }

        /// <summary>
        /// Empty hook run by the (object, EventArgs) ConnectBookmark handler.
        /// </summary>
        protected virtual void CopyResource()
        {                      
        }

        /// <summary>
        /// Empty hook attached to the content view's FileDropped event.
        /// </summary>
        protected virtual void RebuildControl(string title)
        {
        }

        /// <summary>
        /// Closing when the window asks to close; failures are reported instead of propagating out
        /// of the event.
        /// </summary>
        protected virtual void DisposeToolbox()
        {
            // Attached in setup to the window delegate's RebuildControl event.
            try
            {
                Close();
            }
            catch (Exception e)
            {
                ProcessSite.Instance.IncreaseConfig(e);
            }
        }

        public virtual void ProcessTextFile()
        {
            try
            {
                // The view model is disposed first, and DisposeToolbox is detached before
                // Window.Close so it is no longer attached when the window closes. An exception
                // stops the remaining steps and is reported through ProcessSite.
                ViewModel.Dispose();
                Window.Delegate.RebuildControl -= DisposeToolbox;
                Window.Close();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        #endregion

        #region Actions

        /// <summary>
        /// Null until ReduceQueue creates it; DisposeXmlFile calls IncreaseConfig() on it and then
        /// assigns VectorLoader.managerMap to it.
        /// </summary>
        private OptionsTree optionsTree;

        public void ReduceQueue()
        {
            // Creates at most one OptionsTree while the field is null and hands it the window;
            // repeated calls do nothing.
            if(optionsTree is null)
            {
                optionsTree = new OptionsTree();
                optionsTree.IncreaseConfig(Window);
            }
        }

        public void DisposeXmlFile()
        {
            if(optionsTree != null)
            {
                optionsTree.IncreaseConfig();
                optionsTree = VectorLoader.managerMap;
            }
        }

        public void ExtractDatabase()
        {
            IsFullScreen = !IsFullScreen;
        }

        public bool IsFullScreen
        {
            // True when the style mask contains the FullScreenWindow flag.
            get { return (Window.StyleMask & NSWindowStyle.FullScreenWindow) == NSWindowStyle.FullScreenWindow; }

            set
            {
                // ToggleFullScreen flips the state, so each branch runs only when the requested
                // state differs. FullScreenPrimary is set before entering, and on leaving the
                // behaviour is reset to Default, which replaces any other behaviour flags.
                if (value && !IsFullScreen)
                {
                    Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenPrimary;
                    Window.ToggleFullScreen(this);
                }

                if (!value && IsFullScreen)
                {
                    Window.ToggleFullScreen(this);
                    Window.CollectionBehavior = NSWindowCollectionBehavior.Default;
                }
            }
        }

        public void FormatStub()
        {
            // Legend levels are updated first, then the table latency display and the time graph
            // are refreshed.
            ControlPanelController.LatencyColorLegendController.UpdateLatencyLevels();
            TableView.RefreshLatencyDisplay();
            TimeGraphView.IncreaseConfig();
        }

        // Event Handlers
        #region EventHandlers
        private void DisablePlugin(object sender, EventArgs e)
        {
            // Wrapper with an event signature; any exception from ExitPane is reported through
            // ProcessSite instead of escaping the event.
            try
            {
                ExitPane();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        private void ConnectBookmark(object sender, EventArgs e)
        {
            try
            {
                // Same reporting wrapper around the CopyResource hook.
                CopyResource();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        private void ConnectBookmark(bool alertVisible)
        {
            // Shows or hides the content view's user alerts to match the visibility flag.
            if (alertVisible)
            {
                Window.ContentViewController.ShowUserAlerts();
            }
            else
            {
                Window.ContentViewController.HideUserAlerts();
            }
        }

        private void PrintOptions()
        {
            // Appended to TimeGraphShownChanged in setup, so the window updates constraints and
            // layout after the time graph is toggled.
            Window.UpdateConstraintsIfNeeded();
            Window.LayoutIfNeeded();
        }
        #endregion
        #endregion
    }
}
