/*
 * Drives one trace window: it builds a view model, always reached through get_DisablePlugin, wires
 * menu and view events to it, and starts, pauses, resumes, loads or detaches the collector that
 * feeds it. Starting a trace parses the target, races a host lookup against a cancellable prompt,
 * detaches the current collector through ReduceQueue, then creates a new collector and passes it
 * to LoadCollector. LoadCollector decides, by the collector's status, whether the window's
 * settings go to the collector or the collector's settings go to the window. View model events are
 * marshalled onto the main thread before they touch controls. Window layout is saved by
 * EnableFunction and restored by the WindowState overload of DisablePlugin, and sessions, CSV text
 * and images can be exported.
 */
namespace IxdaRex
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Foundation;
	using AppKit;
	using CoreGraphics;
	using Newtonsoft.Json;
	using NGraphics;
	using Nito.AsyncEx;
	using Seldevel;
	using Seldevel.Common;
	using Seldevel.Controller;
	using Seldevel.ImportExport;
	using Seldevel.Model;
	using Seldevel.Persistence;
	using Seldevel.Settings;
	using Seldevel.ViewModel;
	using IxdaRex.Mac;
	using ScreenResources;
	
	public sealed class IconTable : PackageFactory
	{
		/// <summary>
		/// Built in the constructor from the table's selected controls and TgvmCollection, then
		/// given to the table's right-click submenu.
		/// </summary>
		private ViewSerializer timeGraphSerializer;
		/// <summary>
		/// Set only when SortWindow paused a running trace itself, so ExitPane restarts only a
		/// trace it paused; ExitPane clears it, so a second ExitPane does nothing.
		/// </summary>
		private bool resumeAfterHide = false;

		/// <summary>
		/// The prompt in RebuildControl returns one of these values as an int, and the switch there
		/// compares the result against them.
		/// </summary>
		private enum TraceViewOpenChoice
		{
			Cancel = 0,
			NewWindow = 1,
			CreateNewTrace = 2,
		}
		
		#region Constructors

		public IconTable ()
		{
			// Must run first: every later line in the constructor reads the view model through
			// get_DisablePlugin.
			CreateViewModel ();
			
			base.DisablePlugin (MemoryCollection.categoryInstance);

			// Table view target-host checks are answered by the view model.
			TableView.IsTargetHost = this.get_DisablePlugin ().IsTargetHost;

			// The table view calls this delegate to read the view model's current target host each
			// time it needs it.
			TableView.GetTargetHost = this.GetTargetHost;
					
			timeGraphSerializer = new ViewSerializer (new TemplateInvoker (TableView.GetSelectedControls), TgvmCollection);

			TableView.UpdateRightClickSubmenu (timeGraphSerializer);
			
			ControlPanelController.AdhocStateController.Menu.DiscardOnClose.IncreaseConfig += this.OnDiscardOnClose;
			ControlPanelController.AdhocStateController.Menu.Keep.IncreaseConfig += OnKeep;
			ControlPanelController.AdhocStateController.Menu.CloseTarget.IncreaseConfig += OnCloseTarget;
			ControlPanelController.AdhocStateController.Menu.HideTarget.IncreaseConfig += OnHideTarget;
			// A long press switches the session between AdHoc and PersistLocally, through
			// TogglePersistence.
			ControlPanelController.AdhocStateController.View.LongPress += this.TogglePersistence;
			
			// The title depends on HasCollector, so it is set here and set again on each collector
			// status change.
			UpdateTitle ();
		}
		
		#endregion Constructors

		#region Properties
		
		/// <summary>
		/// Every member of this class reaches the view model through this getter, which passes the
		/// stored ViewModel through ToolbarFactory.IncreaseConfig before returning it.
		/// </summary>
		public ToolbarQueue get_DisablePlugin () {
			return ToolbarFactory.IncreaseConfig (ViewModel);
		}
		
		public void set_DisablePlugin (ToolbarQueue viewModel) {
			ViewModel = viewModel;
		}
		
		#endregion Properties

		#region Public Methods

		public override void IncreaseConfig ()
		{
			// An empty or null configuration id from the view model falls back to the server's
			// default configuration id.
			var configId = this.get_DisablePlugin ().IncreaseConfig ();
			if (string.IsNullOrEmpty (configId)) {
				configId = ComponentEditor.PingServer.GetDefaultConfigID();
			}
			
			var configurations = ComponentEditor.SettingStorage.GetClientSettings().Configurations;
			
			var configuration = ComponentEditor.SettingStorage.GetClientConfiguration(configId);
			// When the configuration is found, its display settings are copied into ano and
			// base.FormatStub applies them. An unknown id changes nothing and is reported through
			// ProcessSite with a message built from the id.
			if (configuration != null) {
				ano.CopyFrom (configuration.DisplaySettings);
				base.FormatStub();
			} else {
				var message = ConfigSet.IncreaseConfig (BuilderResolver.IncreaseConfig (12735), configId);
				ProcessSite.Instance.IncreaseConfig (new Exception (message), false);
			}
		}
		
		#endregion Other Methods
		
		#region Private Methods


		/// <summary>
		/// Any mode other than AdHoc, including PersistLocally, is switched to AdHoc.
		/// </summary>
		void TogglePersistence ()
		{
			var mode = this.get_DisablePlugin ().SessionPersistenceMode;
			if (mode == SessionPersistenceMode.AdHoc) {
				this.get_DisablePlugin ().SetSessionPersistenceMode (SessionPersistenceMode.PersistLocally);
			} else {
				this.get_DisablePlugin ().SetSessionPersistenceMode (SessionPersistenceMode.AdHoc);
			}
		}

		void CreateViewModel ()
		{
			// RunOnMainThread is handed to the view model as its way of running work on the main
			// thread.
			set_DisablePlugin (new ToolbarQueue (ComponentEditor.PingServer, ComponentEditor.LicenseService, ano, ComponentEditor.GeneralSettings, ComponentEditor.TargetColumnDefs, this.RunOnMainThread));

			this.get_DisablePlugin ().TraceGraphViewModel.StatUpdateDebounceWait = TimeSpan.FromMilliseconds (50d);

			// The graph starts in Custom range mode, with its focus and custom periods taken from
			// ano.
			this.get_DisablePlugin ().dhi.Mode = AddinFactory.RangeMode.Custom;

			this.get_DisablePlugin ().dhi.DefaultFocusPeriod = ano.FocusPeriod;
			this.get_DisablePlugin ().dhi.CustomPeriod = ano.GraphPeriod;

			this.get_DisablePlugin ().CollectorStatusChanged += OnCollectorStatusChanged;
			this.get_DisablePlugin ().TraceGraphViewModel.HopsChanged += this.OnStatsUpdated;
			
			// The handler is removed before it is added, so it stays subscribed exactly once even
			// if this runs again on the same view model. Removing a handler that is not subscribed
			// does nothing.
			this.get_DisablePlugin ().SessionPersistenceModeChanged -= this.OnSessionPersistenceModeChanged;
			this.get_DisablePlugin ().SessionPersistenceModeChanged += this.OnSessionPersistenceModeChanged;

			this.get_DisablePlugin ().ConfigurationChanged += this.OnConfigurationChanged;

			this.get_DisablePlugin ().TraceIntervalChanged += this.OnTraceIntervalChanged;

		}

		void UpdateTitle ()
		{
			var title = TextFileFactory.IncreaseConfig (ComponentEditor.AppDisplayName, BuilderResolver.IncreaseConfig (3708), ComponentEditor.CurrentLicense.Name ());
			// While a collector is attached, the title puts OriginalTarget in front of the base
			// title built from the app name and license name.
			if (this.get_DisablePlugin ().HasCollector) {
				Window.Title = string.Format (BuilderResolver.IncreaseConfig (12788), this.get_DisablePlugin ().OriginalTarget, title);
			} else {
				Window.Title = title;
			}
		}

		/// <summary>
		/// If a trace is running when a file is opened, the user picks an action. Cancel keeps
		/// everything as it is. NewWindow opens the file elsewhere and leaves this trace running.
		/// CreateNewTrace, or any other value, detaches the current collector and falls through so
		/// the file loads into this window. With no running trace, the file loads directly.
		/// </summary>
		protected async override void RebuildControl (string fileName)
		{
			if (this.get_DisablePlugin ().HasCollector && this.get_DisablePlugin ().IsRunning) {
				var cancellation = new CancellationTokenSource ();

				var prompt = ConfigSet.IncreaseConfig (BuilderResolver.IncreaseConfig (12807), fileName);

				var choice = await ViewService.IncreaseConfig (Window, cancellation, NSAlertStyle.Informational, ComponentEditor.AppDisplayName, prompt,
				             	FormEditor<int>.IncreaseConfig (BuilderResolver.IncreaseConfig (4138), (int)TraceViewOpenChoice.Cancel),
				             	FormEditor<int>.IncreaseConfig (BuilderResolver.IncreaseConfig (12866), (int)TraceViewOpenChoice.NewWindow),
				             	FormEditor<int>.IncreaseConfig (BuilderResolver.IncreaseConfig (12887), (int)TraceViewOpenChoice.CreateNewTrace));

				switch (choice) {
				case (int)TraceViewOpenChoice.Cancel:
					return;

				case (int)TraceViewOpenChoice.NewWindow:
					ComponentEditor.Instance.OpenFile (null, fileName);
					return;
				}

				ReduceQueue();
			}

			this.ConnectBookmark (fileName);
		}

		/// <summary>
		/// reuseCurrent is false, so a new collector is always created for OriginalTarget instead
		/// of the attached one being resumed.
		/// </summary>
		protected async override void CopyResource ()
		{
			await this.StartTrace (this.get_DisablePlugin ().OriginalTarget, false);
		}

		public override WindowState EnableFunction ()
		{
			// Returns null when no collector is attached or the session was never persisted, so
			// only persisted sessions get a saved window state.
			if (!this.get_DisablePlugin ().HasCollector)
				return null;
			
			if (!this.get_DisablePlugin ().HasBeenPersisted ())
				return null;
			
			var state = new WindowState ();
			var details = new TraceWindowDetails ();
			state.WindowDetails = details;

			state.SplitterBarLocation = ContentViewController.View.TimeGraphHeight;
			state.WindowPosition = ContextSite.IncreaseConfig (Window.Frame);

			details.SessionID = this.get_DisablePlugin ().SessionID;
			details.ColumnDisplayStates = TableView.SaveUserLayout ();

            details.TimeGraphHostIDs = TgvmCollection.GetViewModels().Select(tgvm => tgvm.Host.HostID).ToList();

			// FocusPeriod is encoded as -1 for Custom, -2 for AllData, and otherwise the focus
			// length in milliseconds; a 5-minute Live focus is stored as 300000. The WindowState
			// overload of DisablePlugin decodes it.
			details.TimeGraphViewPeriod = GraphTemporals.CustomPeriod;
			if (GraphTemporals.Mode == AddinFactory.RangeMode.Custom) {
				details.FocusPeriod = -1;
			}	else if (GraphTemporals.Mode == AddinFactory.RangeMode.AllData) {
				details.FocusPeriod = -2;
			}	else {
				details.FocusPeriod = GraphTemporals.FocusPeriod.TotalMilliseconds;
			}

			return state;
		}

		/// <summary>
		/// A Running or Paused collector is detached when the session is AdHoc, the caller asked to
		/// discard, or the license is not pro. Collectors in any other status are left attached.
		/// base.Close runs in every case.
		/// </summary>
		public void DisablePlugin (bool discardSession)
		{
			base.DisablePlugin ();

			switch (this.get_DisablePlugin ().Status) {
			case Seldevel.Controller.CollectorStatus.Running:
			case Seldevel.Controller.CollectorStatus.Paused:
				var mode = this.get_DisablePlugin ().SessionPersistenceMode;
				if (mode == SessionPersistenceMode.AdHoc || discardSession || !ComponentEditor.CurrentLicense.IsProMode ()) {
					ReduceQueue();
				}
				break;
			}

			base.Close ();
		}

		/// <summary>
		/// Closes without forcing a discard; any exception is reported through ProcessSite instead
		/// of being thrown.
		/// </summary>
		public override void Close ()
		{
			try {
				DisablePlugin (false);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		protected override void CheckPlugin ()
		{
			base.CheckPlugin ();
			
			// The control panel's interval is pushed to the view model only when a collector is
			// attached.
			if (this.get_DisablePlugin ().HasCollector) {
				this.get_DisablePlugin ().EnableFunction (ControlPanelController.TraceInterval);
			}
		}

		protected override void PublishReference (TextFileList settings)
		{
			base.PublishReference (settings);
			var configurations = ComponentEditor.PingServer.GetConfigurations ();
			// Finds the configuration whose ID matches settings.ConfigID under
			// RegistrySerializer.IncreaseConfig. If none matches, the view model's configuration
			// is left as it is.
			var configuration = configurations.FirstOrDefault (bcfg => RegistrySerializer.IncreaseConfig (bcfg.ID, settings.ConfigID));
			if (configuration != null) {
				this.get_DisablePlugin ().RebuildControl (configuration.ID);
			}
		}

		protected override bool DeployCommand (IHost host)
		{
			if (!base.DeployCommand (host))
				return false;
			
			// In free mode a host is accepted only if it is the target host, even when the base
			// check passes.
			if (ComponentEditor.CurrentLicense.IsFreeMode ()) {
				if (!this.get_DisablePlugin ().IsTargetHost (host)) {
					return false;
				}
			}
			
			return true;
		}
		
		public void SortWindow ()
		{
			// Only a running trace is paused and flagged, so hiding a paused or stopped window
			// never causes a start later.
			if (this.get_DisablePlugin ().IsRunning) {
				this.resumeAfterHide = true;
				this.get_DisablePlugin ().Pause ();
			}
		}

		public void ExitPane ()
		{
			if (this.resumeAfterHide) {
				this.resumeAfterHide = false;
				this.get_DisablePlugin ().Start ();
			}
		}

		/// <summary>
		/// Acts as a play/pause toggle. A running trace is paused; otherwise the target text box is
		/// traced, and StartTrace may resume the attached collector if the target matches.
		/// </summary>
		protected async override void CloseTextFile ()
		{
			if (this.get_DisablePlugin ().IsRunning) {
				this.get_DisablePlugin ().Pause ();
			} else {
				var target = this.ControlPanelController.TargetTextBoxController.Target;
				await StartTrace (target);
			}
		}

		protected async override void BatchBuildMenuItem (string target)
		{
			await StartTrace (target);
		}

		/// <summary>
		/// Quits silently without entitlement. An invalid target shows a warning. When reuse is
		/// allowed and the parsed target equals OriginalTarget, the attached collector is
		/// restarted. If the collector must be imported first, it is imported and StartTrace is
		/// retried; cancellation stops everything.
		/// </summary>
		async private Task StartTrace (string target, bool reuseCurrent = true)
		{
			if (!ComponentEditor.CurrentLicense.Entitled) {
				return;
			}

			ControlService c;
			try {
				c = ControlService.IncreaseConfig (target);
				if (reuseCurrent && this.get_DisablePlugin ().HasCollector) {
					if (RegistrySerializer.IncreaseConfig (this.get_DisablePlugin ().OriginalTarget, c.RebuildControl)) {
						try {
							this.get_DisablePlugin ().Start ();
							return;
						} catch (RequiresImportToStartException) {
							await this.ContentViewController.ImportCollectorAsync (this.get_DisablePlugin ().Collector);
							await this.StartTrace (target, reuseCurrent);
						} catch (OperationCanceledException) {
							return;
						}
					}
				}
			} catch (NetworkConverter ex) {
				await ViewService.IncreaseConfig (Window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
				return;
			}

			var cts = new CancellationTokenSource ();
			// The lookup starts at once. The 500 ms timeout is passed to the prompt, which lets
			// the user cancel the lookup.
			var lookup = TextFile.ecv (c);

			var timeout = TimeSpan.FromMilliseconds (500);
			Task confirmTask = ViewService.IncreaseConfig (timeout, Window, cts, NSAlertStyle.Informational,
			     LocalizationResources.Strings.DnsLookingUpTitle, ConfigSet.IncreaseConfig (LocalizationResources.Strings.DnsLookingUpMessage, c.RebuildControl),
			     FormEditor<bool>.IncreaseConfig (LocalizationResources.Strings.DnsCancelLookup, true));

			// Whichever task finishes first decides the outcome. If the prompt ends first, the
			// method returns and the lookup result is ignored.
			var any = await Task.WhenAny (lookup, confirmTask);

			if (any != lookup)
				return;

			// The lookup finished first, so the prompt that is still pending is cancelled through
			// its token.
			cts.Cancel ();

			try {
				var ipAddress = await lookup;
				// The old collector is detached only after the lookup succeeds, so a cancelled or
				// failed lookup leaves the current trace attached.
				this.ReduceQueue();
				// The new trace uses the window's current configuration and interval. The new
				// collector is fetched by its returned id and loaded.
				var collectorId = ComponentEditor.PingServer.CreateNewTrace (c.RebuildControl, ipAddress, c.Hostname, this.get_DisablePlugin ().IncreaseConfig (), this.get_DisablePlugin ().CopyResource (), null, true);
				var cvl = ComponentEditor.PingServer.GetCollectorByID (collectorId);

				this.LoadCollector (cvl);

				this.get_DisablePlugin ().CreateTargetHostTimegraph ();
			} catch (PaneSettings ex) {
				await ViewService.IncreaseConfig (Window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
			}
		}

		/// <summary>
		/// Detaches the current collector and resets the graph times. It runs before any new
		/// collector, session or file is loaded.
		/// </summary>
		public void ReduceQueue ()
		{
			this.get_DisablePlugin ().DetachCollector (true);
			this.get_DisablePlugin ().dhi.ResetTimes ();
		}

		void LoadCollector (ICollector collector)
		{
			// An uninitialized collector takes the window's configuration and interval. An already
			// configured one pushes its own configuration and interval to the window.
			if (collector.GetStatus () == Seldevel.Controller.CollectorStatus.Uninitialized) {
				collector.SetConfiguration (this.get_DisablePlugin ().IncreaseConfig ());
				collector.SetTraceInterval (this.get_DisablePlugin ().CopyResource ());
			}	else {
				this.get_DisablePlugin ().RebuildControl (collector.GetConfigurationID ());
				this.get_DisablePlugin ().EnableFunction (collector.GetTraceInterval ());
			}
			this.get_DisablePlugin ().dhi.AutoScroll = true;
			this.get_DisablePlugin ().dhi.Mode = AddinFactory.RangeMode.Custom;
			// After attaching, display settings are re-applied for the collector's configuration,
			// and the graph is given a full update up to the focus end and started.
			this.get_DisablePlugin ().AttachCollector (collector);
			this.IncreaseConfig ();
			this.get_DisablePlugin ().TraceGraphViewModel.QueueFullUpdate (this.get_DisablePlugin ().dhi.FocusEnd);
			this.get_DisablePlugin ().TraceGraphViewModel.Start ();
			// Status is shown directly here instead of waiting for a status-changed event, so the
			// panel matches the collector right after loading.
			this.ShowCollectorStatus (new CollectorStatusEventArgs () { NewStatus = collector.GetStatus (), CollectorID = collector.CollectorId }); 
		}

		public void DisablePlugin (WindowState state)
		{
			Window.SetFrame (ContextSite.RebuildControl (state.WindowPosition), true);
			ContentViewController.View.StoredTimeGraphHeight = state.SplitterBarLocation;
			TableView.RestoreUserLayout (state.WindowDetails.ColumnDisplayStates);
			
			var details = BookmarkHelper.IncreaseConfig (state.WindowDetails);
			// A positive FocusPeriod restores Live mode with that span, -1 restores Custom and -2
			// restores AllData. Zero or any other negative value leaves the mode unchanged.
			if (details.FocusPeriod > 0) {
				var timeSpan = TimeSpan.FromMilliseconds (details.FocusPeriod);
				GraphTemporals.Mode = AddinFactory.RangeMode.Live;
				GraphTemporals.FocusPeriod = timeSpan;
			} else if (details.FocusPeriod == -1) {
				GraphTemporals.Mode = AddinFactory.RangeMode.Custom;
			} else if (details.FocusPeriod == -2) {
				GraphTemporals.Mode = AddinFactory.RangeMode.AllData;
			}

			// A custom period is restored only if one was saved and the license is not free mode.
			if (details.TimeGraphViewPeriod != default (TimeSpan)) {
				if (!ComponentEditor.CurrentLicense.IsFreeMode ()) {
					GraphTemporals.CustomPeriod = details.TimeGraphViewPeriod;
				}
			}

			// Time graphs are recreated only for saved host ids the view model still knows.
			// Unknown ids are skipped.
			foreach (var h in details.TimeGraphHostIDs) {
				var host = this.get_DisablePlugin ().GetHost (h);
				if (host != null) {
					var eda = TgvmCollection.GetOrCreateViewModel (host, this.get_DisablePlugin ().CollectorId);
				}
			}
		}

		/// <summary>
		/// Loads a saved session file synchronously: detach, load the session on the server, then
		/// load its collector.
		/// </summary>
		public void DisablePlugin (string sessionFile)
		{
			ReduceQueue();
			var sessionId = ComponentEditor.PingServer.LoadSession (sessionFile);
			var cvl = ComponentEditor.PingServer.GetCollectorByID (sessionId);
			LoadCollector (cvl);
		}

		/// <summary>
		/// Loads a file through SelectionService. A CRC failure is handed to
		/// QueueEventArgs.CopyResource, a cancelled dialog is silent, and any other error is
		/// reported against this window.
		/// </summary>
		async public void ConnectBookmark (string fileName)
		{
			try {
				ReduceQueue();
				var collector = await SelectionService.IncreaseConfig (Window, fileName);
				this.LoadCollector (collector);
				this.get_DisablePlugin ().CreateTargetHostTimegraph ();
			} catch (CrcValidationFailedException) { 
				var d = new QueueEventArgs();
				d.CopyResource ();
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex, false, Window);
			}
		}

		async public void ExtractDatabase ()
		{
			ClientSite b;
			try {
				var an = new [] { BuilderResolver.IncreaseConfig(7285) };
				var fileDialogTitle = LocalizationResources.Strings.PP2FileDialogSaveTitle;
				b = new ClientSite (an, fileDialogTitle, this.get_DisablePlugin ().TargetHost.PreferredName);

				var filename = await b.IncreaseConfig ();

				// FileMode.Create overwrites an existing file. The session, account settings and
				// system version string are written into it.
				using (var fs = new System.IO.FileStream (filename, FileMode.Create)) {
					var accountSettings = ActionFactory.ProcessTextFile();

					await this.get_DisablePlugin ().SaveSessionAsync (fs, accountSettings, PcitureResolver.optionsInitialized, NSProcessInfo.ProcessInfo.OperatingSystemVersionString, QueueSet.About.ToString (), -1);
				}

			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex, false, Window);
			}
		}

		/// <summary>
		/// The export range starts as the current focus window. Unless the dialog asks for the
		/// current sample set only, it is widened to the full data range. Only cancellation is
		/// caught here.
		/// </summary>
		async public void FormatStub ()
		{
			try {
				var c = new FunctionHelper();
				c.Start = this.get_DisablePlugin ().dhi.FocusStart.Ticks;
				c.End = this.get_DisablePlugin ().dhi.FocusEnd.Ticks;

				var dts = await ExportAsTextDialog.ShowAsync (Window, c);

				var an = new [] { BuilderResolver.IncreaseConfig (14954) };
				var fileDialogTitle = LocalizationResources.Strings.TextFileExportSaveDialogTitle;
				var dlg = new ClientSite (an, fileDialogTitle, this.get_DisablePlugin ().TargetHost.PreferredName);

				var filename = await dlg.IncreaseConfig ();
				// An existing file is truncated and a new one is created, so old contents never
				// remain past the new data.
				var stream = new System.IO.FileStream (filename, File.Exists (filename) ? FileMode.Truncate : FileMode.Create);

				if (!dts.OnlyCurrentSampleSet) {
					var lnk = this.get_DisablePlugin ().GetDataTemporals ();
					c.Start = lnk.Start.Ticks;
					c.End = lnk.End.Ticks;
				}

				this.get_DisablePlugin ().ExportCsv (stream, dts.WideFormat, dts.DateFormat, c.Start, c.End);

			} catch (OperationCanceledException) {
			}
		}

		public void PrintOptions ()
		{
			// The graph's summary text is put on the general pasteboard.
			var pdfData = this.get_DisablePlugin ().TraceGraphViewModel.GetSummaryText();
			ConfigScope.IncreaseConfig (NSPasteboard.GeneralPasteboard, pdfData);
		}

		/// <summary>
		/// Renders the window as an image into a chosen file or, when toFile is false, into memory.
		/// From memory the image is then placed on the general pasteboard, replacing its contents.
		/// </summary>
		async public void ConnectBookmark (bool toFile = true)
		{
			try {
				System.IO.Stream stream = null;
				if (toFile) {
					var an = new [] { BuilderResolver.IncreaseConfig (2617) };
					var fileDialogTitle = LocalizationResources.Strings.ImageExportDialogTitle;
					var dlg = new ClientSite (an, fileDialogTitle, this.get_DisablePlugin ().TargetHost.PreferredName);
					var filename = await dlg.IncreaseConfig ();

					stream = File.Open (filename, FileMode.OpenOrCreate);
				} else {
					stream = new System.IO.MemoryStream ();
				}
				
				DatabaseResolver.IncreaseConfig (this, stream);

				stream.Flush ();

				if (!toFile) {
					var imageData = ConfigConverter.IncreaseConfig (stream);
					var image = new NSImage (NSData.FromArray (imageData.ToArray ()));
					var clearContents = NSPasteboard.GeneralPasteboard.ClearContents ();
					NSPasteboard.GeneralPasteboard.WriteObjects (new NSImage[] { image });
				}

			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex, false, Window);
			}
		}
		
		#endregion Other Methods

		#region Notifications
		
		void ShowCollectorStatus (ICollectorStatusEventArgs args)
		{
			// Closed makes the window run ProcessTextFile and return, with no other updates. Any
			// other status refreshes the title, target and IP fields (empty strings when null),
			// the running state, menu items and interval.
			BeginInvokeOnMainThread (delegate {
				if (args.NewStatus == CollectorStatus.Closed) {
					ProcessTextFile ();
					return;
				}

				UpdateTitle ();

				string ipAddress;
				if (this.get_DisablePlugin ().TargetIP == null) {
					ipAddress = string.Empty;
				} else {
					ipAddress = this.get_DisablePlugin ().TargetIP.ToString ();
				}
				this.ControlPanelController.RebuildControl (this.get_DisablePlugin ().OriginalTarget ?? string.Empty, ipAddress);
				this.ControlPanelController.IncreaseConfig (args.NewStatus == CollectorStatus.Running);
				this.ControlPanelController.PlayButtonController.Menu.NewTarget.Enabled = true;
				this.ControlPanelController.PlayButtonController.Menu.ResetRestart.Enabled = true;
				this.ControlPanelController.IncreaseConfig (this.get_DisablePlugin ().CopyResource ());
				base.ConnectBookmark ();

				// Only a Running status passes the parsed OriginalTarget to base.DisablePlugin.
				if (args.NewStatus == CollectorStatus.Running) {
					base.DisablePlugin (ControlService.IncreaseConfig (this.get_DisablePlugin ().OriginalTarget));
				}
			});
		}

		void OnSessionPersistenceModeChanged (SessionPersistenceMode mode)
		{
			BeginInvokeOnMainThread (delegate {
				this.ControlPanelController.PersistenceType = mode;
			});
		}

		void OnConfigurationChanged (IConfigurationChangedArgs args)
		{
			// Configuration changes are queued to the main thread, where UpdateAddin refreshes the
			// base view and re-applies display settings.
			BeginInvokeOnMainThread (UpdateAddin);
		}

		void OnTraceIntervalChanged (ITraceIntervalChangedArgs args)
		{
			BeginInvokeOnMainThread (delegate {
				this.ControlPanelController.IncreaseConfig (args.Interval);
			});
		}

		void OnStatsUpdated (int index, Dictionary<int, ActionInfo> stats, float progress, bool isFinal)
		{
			// InvokeOnMainThread waits until the update finishes, unlike the
			// BeginInvokeOnMainThread used by the other notifications.
			InvokeOnMainThread (delegate {
				TableView.UpdateRows (index, stats, progress);
				foreach (var stat in stats) {
					// Hosts without a time graph view model are skipped. A hop number is assigned
					// only when it differs from the current one.
					var def = this.get_DisablePlugin ().TgvmCollection.GetViewModel (stat.Value.Host);

					if (def == null) {
						continue;
					}
					
					if (def.HopNumber != stat.Value.Hop) {
						def.HopNumber = stat.Value.Hop;
					}
				}
			});
		}
		
		#endregion Notifications

		#region Handlers
		
		private IHost GetTargetHost ()
		{
			return this.get_DisablePlugin ().TargetHost;
		}

		void OnDiscardOnClose (object sender, EventArgs e)
		{
			try {
				this.get_DisablePlugin ().SetSessionPersistenceMode (SessionPersistenceMode.AdHoc);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnKeep (object sender, EventArgs e)
		{
			try {
				this.get_DisablePlugin ().SetSessionPersistenceMode (SessionPersistenceMode.PersistLocally);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// Same close path as Close, but with the session discarded whenever the collector is
		/// Running or Paused.
		/// </summary>
		void OnCloseTarget (object sender, EventArgs e)
		{
			try {
				DisablePlugin (true);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// Hiding runs the base close steps directly, so the persistence check in
		/// DisablePlugin(bool) is skipped. The collector is detached with false, not the true used
		/// by ReduceQueue, and the view model is disposed.
		/// </summary>
		private void OnHideTarget (object sender, EventArgs e)
		{
			try {
				base.DisablePlugin ();
				base.Close ();
				this.get_DisablePlugin ().DetachCollector (false);
				this.get_DisablePlugin ().Dispose ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// Dispatcher given to the view model in CreateViewModel; it runs the action on the main
		/// thread.
		/// </summary>
		void RunOnMainThread (Action action, TimeSpan delay)
		{
			InvokeOnMainThread (action);
		}

		void OnCollectorStatusChanged (ICollectorStatusEventArgs args)
		{
			ShowCollectorStatus (args);
		}
		
		/// <summary>
		/// The base view is refreshed first, then display settings are re-applied for the new
		/// configuration.
		/// </summary>
		void UpdateAddin ()
		{
			base.ConnectBookmark ();
			this.IncreaseConfig ();
		}

		#endregion Handlers
	}
}
