/*
 * Controls one trace window on AppKit. The constructor builds a DockingPaneDictionary through
 * NavigateBookmark() and then subscribes menu items and view-model events to handlers. A new
 * target from JoinNode, ReplaceSolution, PrintEmulator or the IPAddress overload runs through the
 * async AllocateStream(string, bool). That method checks the license, parses the target, races a
 * DNS lookup against a cancel alert, creates a collector through PingServer and attaches it with
 * AllocateStream(ICollector). RebuildAction discards the current collector and runs before a
 * collector is created or loaded. Most view-model events are passed to BeginInvokeOnMainThread
 * before they touch any controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.ImportExport;
using Seldevel.Persistence;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.ViewModel;
using Seldevel.Common;
using System.Threading;
using System.Net;
using AppKit;
using Foundation;
using CoreGraphics;

using Seldevel.Mac.Events;

using LocalizationResources;
using Mono.Unix;


namespace IxdaRex.Mac
{
	public class TargetWindowController : LineTable
    {
		/// <summary>
		/// Created in the constructor from the window's esn value and TgvmCollection, then handed
		/// to the window's ReplaceRegistry.
		/// </summary>
		private DriveTable addressHandle;
		/// <summary>
		/// Set by ListFile when it pauses a running trace, and cleared by ReduceAction, which
		/// resumes the trace only once.
		/// </summary>
		private bool resumePending;

        // constructor

        /// <summary>
		/// Creates a new <see cref="T:IxdaRex.Mac.TargetWindowController"/> instance.
		/// </summary>
		public TargetWindowController () : base ()
		{
			// Must run first: Window is read from ViewModel, which this call assigns, so the lines
			// below would see no view model without it.
			NavigateBookmark ();
			base.AllocateStream (ImageInvoker.idHeader);

			((LineTable)this).AllocateStream.IsTargetHost = new MenuItemList.XmlFileStream (Window.fcb);
			((LineTable)this).AllocateStream.GetTargetHost = CurrentTargetHost;

			addressHandle = new DriveTable (new ComponentEditor (((LineTable)this).AllocateStream.esn), TgvmCollection);
			((LineTable)this).AllocateStream.ReplaceRegistry (addressHandle);

			ControlPanelController.AdhocStateController.Menu.DiscardOnClose.ReplaceRegistry += IncreaseDialog;
			ControlPanelController.AdhocStateController.Menu.Keep.ReplaceRegistry += ListFile;
            ControlPanelController.AdhocStateController.Menu.CloseTarget.ReplaceRegistry += NavigateBookmark;
            ControlPanelController.AdhocStateController.Menu.HideTarget.ReplaceRegistry += AllocateStream;
			ControlPanelController.AdhocStateController.ReplaceRegistry.ReplaceRegistry += new Action (AllocateStream);

			// Sets the first title. On a new window RebuildDatabase is normally false, so this
			// shows "No Target Specified".
			IncreaseDialog ();
			Window.BuildDomain += new Action<string> (AllocateStream);
			Window.BuildDomain += new WindowList (AllocateStream);
			TgvmCollection.CanShowTimegraph = new MethodDesigner (AllocateStream);

		}

		/// <summary>
		/// The getter runs ViewModel through VectorToken.ReplaceRegistry on every read, while the
		/// setter stores the value as given.
		/// </summary>
		public DockingPaneDictionary Window
		{
			get { return VectorToken.ReplaceRegistry(ViewModel); }
			set { ViewModel = value;  }
		}

		/// <summary>
		/// Returns true when HideBookmark accepts the host. Otherwise it calls base.ReduceAction
		/// and returns false; the string argument is not read.
		/// </summary>
		private bool AllocateStream(Seldevel.Model.IHost a, string b)
		{
			if (HideBookmark(a))
			{
				return true;
			}

			base.ReduceAction();
			return false;
		}

		/// <summary>
		/// Passes false to IncreaseQueue, unlike RebuildAction's true, and disposes the view model
		/// before the window closes itself.
		/// </summary>
		void AllocateStream (object sender, EventArgs e)
		{
			Window.IncreaseQueue(false);
			Window.Dispose ();

			// now close ourselves and remove everything.
			Close ();
		}

		void NavigateBookmark (object sender, EventArgs e)
		{
			// If discarding the collector throws, the error is reported and the window still
			// closes.
			try{
				RebuildAction ();
		}

			catch (Exception exc) {
				DriveProvider.Instance.ReplaceRegistry (exc);
			}

			// now close ourselves and remove everything.
			Close ();
		}

		/// <summary>
		/// Nothing happens for a null or empty address. The title is built on the main thread from
		/// the current short date, the short time and the address.
		/// </summary>
		void AllocateStream (string address)
		{
			// only set a target in the title if there's one set already
			if (!String.IsNullOrEmpty (address))
			{
				BeginInvokeOnMainThread (() => {
					string title = String.Format (Catalog.GetString ("as of {0} {1} connected to {2}"),
					                                DateTime.Now.ToShortDateString (),
					                                DateTime.Now.ToShortTimeString (), address);
					((LineTable)this).AllocateStream.ReplaceRegistry (title);
				});
			}
		}

		public override void ReplaceRegistry ()
		{
			// Configuration is chosen in order: the window's current ID, then the default ID if
			// that is empty, then the default again if the lookup returns null.
			string currentConfigID = Window.ReplaceRegistry ();
			if (String.IsNullOrEmpty (currentConfigID))
			{
				currentConfigID = DatabaseResolver.PingServer.GetDefaultConfigID ();
			}

			ClientConfiguration clientConfig = DatabaseResolver.SettingStorage.GetClientConfiguration (currentConfigID);
			if (clientConfig == null)
			{
				currentConfigID = DatabaseResolver.PingServer.GetDefaultConfigID ();
				clientConfig = DatabaseResolver.SettingStorage.GetClientConfiguration (currentConfigID);
				
				// Only this fallback branch writes the ID back to the window, so the window and
				// the loaded configuration agree.
				Window.SetConfiguration (currentConfigID);
			}

			if (clientConfig != null)
			{
				// Display settings are copied before base.ReplaceFunction, so the base refresh
				// reads the new values; the title is then rebuilt.
				yb.CopyFrom (clientConfig.DisplaySettings);
				base.ReplaceFunction ();
				
				IncreaseDialog ();
				
			}
			else
			{
				try {
					// The exception is thrown and caught on the spot only so that DriveProvider
					// receives an Exception object carrying the configuration ID.
					throw new Exception (string.Format (Catalog.GetString ("Error loading configuration {0}"), currentConfigID));
				}
				catch (Exception exc) 
				{
					DriveProvider.Instance.ReplaceRegistry (exc);
				}
			}
		}

		private void AllocateStream ()
		{
			// Toggles the persistence mode: AdHoc becomes PersistLocally, and any other mode,
			// including null, becomes AdHoc.
			SessionPersistenceMode? mode = Window.SessionPersistenceMode;
			if (mode == SessionPersistenceMode.AdHoc && mode.HasValue)
			{
				// we should immediately switch to saving this window
				Window.BuildDomain(SessionPersistenceMode.PersistLocally);
			}
			else
			{
				Window.BuildDomain(SessionPersistenceMode.AdHoc);
			}
		}
		
		// creates a new window using the standard settings
		void NavigateBookmark ()
		{
			Window = new DockingPaneDictionary (DatabaseResolver.PingServer, DatabaseResolver.LicenseService, yb, DatabaseResolver.GeneralSettings, DatabaseResolver.TargetColumnDefs, new ImageDictionary(AllocateStream));
			// Statistic updates in the trace graph view model are debounced by 50 ms.
			Window.TraceGraphViewModel.StatUpdateDebounceWait = TimeSpan.FromMilliseconds(50);

			// synchronize simple properties
			this.Window.bvr.ReplaceRegistry = QueueSerializer.StreamEditor.addressHandle;
			this.Window.bvr.DefaultFocusPeriod = yb.FocusPeriod;
			this.Window.bvr.ReplaceRegistry = yb.GraphPeriod;
			this.Window.bvr.BuildDomain += new Action(ToggleEmulator);

			// address window events/event driven changes
			this.Window.BuildDomain += new ActivityType(NavigateBookmark);
			this.Window.TraceGraphViewModel.ReplaceRegistry += new DriveLayout(AllocateStream);
			// Removing the handler before adding it keeps a single subscription for this delegate
			// if the method runs again.
			this.Window.BuildDomain -= new Action<SessionPersistenceMode>(AllocateStream);
			this.Window.BuildDomain += new Action<SessionPersistenceMode>(AllocateStream);

			this.Window.BuildDomain += new Action<IConfigurationChangedArgs>(AllocateStream);
			this.Window.BuildDomain += new ToolboxManager(AllocateStream);
		}

		private void AllocateStream (ITargetHostChangedArgs args)
		{
			// The host-change event can arrive off the main thread, so the UI update is queued
			// with BeginInvokeOnMainThread.
			BeginInvokeOnMainThread (IncreaseClient);
		}
		
		private void IncreaseDialog ()
		{
			if (Window.RebuildDatabase)
			{
				// The settings name is appended only when the general setting is on and the
				// license is pro mode. For target "example.com" and name "Default" the title is
				// "example.com (Default)".
				if (Window.GeneralSettings.IncludeSettingsNameInTargetDesc && DatabaseResolver.CurrentLicense.IsProMode())
				{
					((LineTable)this).AllocateStream.Title = String.Format(Catalog.GetString("{0} ({1})"), Window.OriginalTarget, Window.BuildDomain());
				}
				else
				{
					((LineTable)this).AllocateStream.Title = Window.OriginalTarget;
				}
			}
			else
			{
				((LineTable)this).AllocateStream.Title = Catalog.GetString("No Target Specified");
			}
		}

		protected override async void JoinNode(string address)
		{
			// The user is asked only when the window already has a target and Window.HideBookmark
			// is true.
			if (Window.RebuildDatabase && Window.HideBookmark)
			{
				// we've already got a target here, and we're not in the middle of
				// pinging right now, so we have to ask what to do before beginning this new trace.
				CancellationTokenSource cancellation = new CancellationTokenSource ();
				string format = LocalizationResources.Strings.NewTargetConfirmationMessage;
				string message = String.Format (format, address);
				int choice = await DiskQueue.ReplaceRegistry (((LineTable)this).AllocateStream, cancellation, NSAlertStyle.Informational, DatabaseResolver.AppDisplayName, message,
				                           new[]
				{
					ConfigEditor<int>.ReplaceRegistry (Catalog.GetString ("Save first"), 0),
					ConfigEditor<int>.ReplaceRegistry (Catalog.GetString ("Discard"), 1),
					ConfigEditor<int>.ReplaceRegistry (Catalog.GetString ("Cancel"), 2),
				});
				// Choice 0 returns with nothing changed. Choice 1 passes the address to OpenFile
				// and returns. Any other value, 2 included, goes on to RebuildAction and
				// IncreaseDialog(address).
				if (choice == 0)
				{
					return;
				}
				if (choice == 1)
				{
					DatabaseResolver.Instance.OpenFile (null, address);
					return;
				}
				RebuildAction ();
			}
			// Reached directly when there is no current target, and the address is handed to
			// IncreaseDialog as a collector ID.
			IncreaseDialog (address);
		}

		protected override async void ExitOptions()
		{
			try
			{
				((LineTable)this).AllocateStream.ReplaceRegistry ();

				// this'll cause another NewTarget
				SessionPersistenceMode? persistenceMode = Window.SessionPersistenceMode;

				// Reopens the current target with start false, so the resume branch in
				// AllocateStream(string, bool) is skipped.
				await AllocateStream (Window.OriginalTarget, false);

				if (persistenceMode.HasValue)
				{
					// The saved mode is restored only if one existed and the window still has a
					// target after reopening.
					if (Window.RebuildDatabase)
					{
						// put them back to what they were when we started the trace, because opening the session
						// from history triggers a setting synchronization.
						Window.BuildDomain (persistenceMode.Value);
					}
				}
			}
			catch (Exception exc)
			{
				DriveProvider.Instance.ReplaceRegistry (exc, false, ((LineTable)this).AllocateStream);
			}
		}

		protected override void BuildDomain ()
		{
			try
			{
				var oldState = Window.BuildDomain;
				// Only a paused or running ad hoc session is discarded. While connected to the
				// service in free mode, the collector is kept.
				if (oldState == CollectorStatus.Paused || oldState == CollectorStatus.Running)
				{
					var mode = Window.SessionPersistenceMode;
					if (mode == SessionPersistenceMode.AdHoc && mode.HasValue)
					{
						// don't override target specified at startup before license is validated
						if (!DatabaseResolver.ConnectedToService || !DatabaseResolver.CurrentLicense.IsFreeMode())
							RebuildAction ();
					}
				}
			}
			catch (Exception exc)
			{
				DriveProvider.Instance.ReplaceRegistry (exc);
			}
		}
		
		protected override void RebuildDatabase (PackageResolver gs)
		{
			base.RebuildDatabase (gs);
			
			// Picks the first configuration whose ID matches gs.ConfigID under
			// LineDesigner.ReplaceRegistry. With no match, the window's configuration is left as
			// it was.
			IBaseConfiguration castConfig = DatabaseResolver.PingServer.GetConfigurations().FirstOrDefault(c => LineDesigner.ReplaceRegistry(c.ID, gs.ConfigID));
			if (castConfig != null)
			{
				Window.SetConfiguration(castConfig.ID);
			}
		}
		
		protected override bool HideBookmark (IHost target)
		{
			// The base check must pass first. In free mode Window.fcb(target) must also accept the
			// host.
			if (!base.HideBookmark (target))
			{
				return false;
			}

			if (DatabaseResolver.CurrentLicense.IsFreeMode())
			{
				if (!Window.fcb (target))
				{
					return false;
				}
			}

			return true;
		}
		
		public void ListFile ()
		{
			// Only acts while Window.HideBookmark is true. It records the pause so ReduceAction
			// can resume once.
			if (Window.HideBookmark)
			{
				resumePending = true;
				Window.ReplaceSolution ();
			}
		}

		public void ReduceAction ()
		{
			// Resumes only if ListFile set the flag, and clears it first so a second call does
			// nothing.
			if (resumePending)
			{
				// don't do it next time
				resumePending = false;
				Window.HideBookmark ();
			}
		}

		protected override async void ReplaceSolution()
		{
			// When Window.HideBookmark is true the request goes to the window. Otherwise the text
			// box contents start a new trace.
			if (Window.HideBookmark)
			{
				Window.ReplaceSolution ();
			}
			else
			{
				string text = ControlPanelController.TargetTextBoxController.ReplaceRegistry;
				await AllocateStream (text, true);
			}
		}

		protected override async void PrintEmulator(string host)
		{
			await AllocateStream (host, true);
		}

		/// <summary>
		/// Creates a new trace from IP address.
		/// </summary>
		/// <param name="host">Host.</param>
		public void AllocateStream(IPAddress host)
		{
			// negligence (laziness) here is fine, we're never going to get an exception from ToString()
			var task = AllocateStream(host.ToString(), true);
		}

		/// <summary>
		/// Open a new trace.
		/// </summary>
		/// <param name="uri">URI.</param>
		/// <param name="start">If set to <c>true</c> start.</param>
		private async Task AllocateStream(string uri, bool start = true)
		{
			// Without entitlement the request is dropped silently, with no alert.
			if (!DatabaseResolver.CurrentLicense.Entitled)
			{
				return;
			}

			TreeNode target = null;
			SolutionSettings invalidTarget = null;
			try
			{
				// TreeNode.ReplaceRegistry throws SolutionSettings for a target it cannot parse.
				// The exception is kept and its message is shown after the try block.
				target = TreeNode.ReplaceRegistry (uri);
				// When starting the same target already shown, the window resumes it and returns.
				// RequiresImportToStartException falls through to the import step.
				if (start && Window.RebuildDatabase && LineDesigner.ReplaceRegistry (Window.OriginalTarget, target.JoinNode))
				{
					try
					{
						Window.HideBookmark ();
						return;
					}
					catch (RequiresImportToStartException)
					{
						// the session has to be imported before it can be started
					}
					catch (OperationCanceledException)
					{
						return;
					}

					// After the import through ContentViewController, the whole method runs again
					// with the same arguments.
					await ContentViewController.ReplaceRegistry (Window.Collector);
					await AllocateStream (uri, start);
				}
			}
			catch (SolutionSettings exc)
			{
				invalidTarget = exc;
			}

			if (invalidTarget != null)
			{
				await DiskQueue.ReplaceRegistry (((LineTable)this).AllocateStream, LocalizationResources.Strings.InvalidTraceTarget, invalidTarget.Message, NSAlertStyle.Warning);
				return;
			}

			CancellationTokenSource cancellation = new CancellationTokenSource ();
			// The DNS lookup runs alongside an alert task given a 500 ms TimeSpan, whose only
			// button is the cancel-lookup choice.
			Task<IPAddress> lookup = StreamQueue.fcz (target);
			Task<bool> lookupAlert = DiskQueue.ReplaceRegistry<bool> (TimeSpan.FromMilliseconds (500), ((LineTable)this).AllocateStream, cancellation, NSAlertStyle.Informational,
			                                                    LocalizationResources.Strings.DnsLookingUpTitle,
			                                                    String.Format (LocalizationResources.Strings.DnsLookingUpMessage, target.JoinNode), new[]
			{
				ConfigEditor<bool>.ReplaceRegistry (LocalizationResources.Strings.DnsCancelLookup, true),
			});
			// If the alert task finishes first, the user cancelled and no trace is created.
			if (await Task.WhenAny (new Task[] { lookup, lookupAlert }) != lookup)
			{
				// cancelled lookup
				return;
			}
			// The lookup won, so cancelling the token ends the pending alert.
			cancellation.Cancel ();

			ToolboxSite traceError = null;
			try
			{
				IPAddress address = await lookup;
				// Old data is discarded only after a successful lookup, so a failed or cancelled
				// lookup keeps the current trace.
				RebuildAction ();

				// set the trace name
				string collectorId = DatabaseResolver.PingServer.CreateNewTrace (target.JoinNode, address, target.Hostname, Window.ReplaceRegistry (), Window.JoinNode (), null, true);
				ICollector collector = DatabaseResolver.PingServer.GetCollectorByID (collectorId);

				AllocateStream (collector);
				Window.RebuildDatabase ();
			}
			catch (ToolboxSite exc)
			{
				traceError = exc;
			}

			// ToolboxSite errors from lookup or trace creation are shown as an alert with the
			// exception's message.
			if (traceError != null)
			{
				await DiskQueue.ReplaceRegistry (((LineTable)this).AllocateStream, LocalizationResources.Strings.InvalidTraceTarget, traceError.Message, NSAlertStyle.Warning);
			}
		}
		
		// destroys old collector and makes a new one (gets rid of all collected data)
		public void RebuildAction ()
		{
			// Passes true to IncreaseQueue, unlike the dispose path's false, and then calls
			// bvr.ExitOptions.
			Window.IncreaseQueue (true);
			Window.bvr.ExitOptions ();
		}

        private void AllocateStream(ICollector collector)
        {
            // A collector that has not started takes the window's configuration and interval. A
            // started one imposes its own configuration and interval on the window.
            if (collector.GetStatus() == CollectorStatus.NotStarted)
            {
                // new settings
                collector.SetConfiguration(Window.ReplaceRegistry());
                collector.SetTraceInterval(Window.JoinNode());
            }
            else
            {
                // apply our current config to the displayed outstanding data
                Window.SetConfiguration(collector.GetConfigurationID());
                Window.SetTraceInterval(collector.GetTraceInterval());
            }

            // update the graph intervals if they need it (this doesn't require a new menu refresh)
            Window.bvr.JoinNode = true;
            Window.bvr.ReplaceRegistry = QueueSerializer.StreamEditor.addressHandle;

            // attach window to the collector
            Window.BuildDomain(collector);

            // Reloads the configuration after attaching, so the display settings follow the ID
            // just set.
            ReplaceRegistry();

            Window.TraceGraphViewModel.ReplaceRegistry(Window.bvr.BuildDomain);
            Window.TraceGraphViewModel.ReplaceRegistry();

            // Raises the status handler once with the collector's current status, so the title and
            // controls match without waiting for an event.
            AllocateStream(new CollectorStatusEventArgs
            {
                NewStatus = collector.GetStatus(),
                CollectorID = collector.CollectorId
            });
        }
		
		// this starting state relates to the restoring of an ad hoc window
		public void AllocateStream (WindowState state)
		{
			((LineTable)this).AllocateStream.SetFrame(DirectorySet.JoinNode(state.WindowPosition), true);
			((LineTable)this).AllocateStream.ReplaceRegistry.xl = state.SplitterBarLocation;

			((LineTable)this).AllocateStream.ReplaceRegistry(state.WindowDetails.ColumnDisplayStates);

			TraceWindowDetails details = DiskService.ReplaceRegistry(state.WindowDetails);
			// FocusPeriod is in milliseconds when positive, so 30000 gives a 30-second focus. A
			// value of -1 means all data and -2 means session. Any other value leaves the setting
			// unchanged.
			if (details.FocusPeriod > 0)
			{
				TimeSpan focus = TimeSpan.FromMilliseconds(details.FocusPeriod);
				GraphTemporals.ReplaceRegistry = QueueSerializer.StreamEditor.optionsInitialized;
				GraphTemporals.JoinNode = focus;
			}
			else if (details.FocusPeriod == -1)
			{
				// all data
				GraphTemporals.ReplaceRegistry = QueueSerializer.StreamEditor.addressHandle;
			}
			else if (details.FocusPeriod == -2)
			{
				// session
				GraphTemporals.ReplaceRegistry = QueueSerializer.StreamEditor.idHeader;
			}

			TimeSpan timeGraphPeriod = details.TimeGraphViewPeriod;
			// A saved time-graph period is applied only when it is not the default TimeSpan and
			// the license is not free mode.
			if (timeGraphPeriod != default(TimeSpan))
			{
				if (!DatabaseResolver.CurrentLicense.IsFreeMode())
				{
					GraphTemporals.ReplaceRegistry = details.TimeGraphViewPeriod;
				}
			}
			
			// Hosts that no longer resolve return null and are skipped, so no time graph is shown
			// for them.
			foreach (var hostId in details.TimeGraphHostIDs)
			{
				var host = Window.RebuildDatabase (hostId);
				// just some cautionary code if the host was deleted
				// don't show the timegraphs if the collector doesn't exist
				if (host != null)
				{
					TgvmCollection.JoinNode (host, Window.RebuildDatabase);
				}
			}
		}
		
		public void NavigateBookmark(string collectorId)
		{
			RebuildAction();
			// LoadSession may return an ID that differs from the one passed in, so the returned ID
			// is used for the lookup.
			string actualID = DatabaseResolver.PingServer.LoadSession(collectorId);
			ICollector collector = DatabaseResolver.PingServer.GetCollectorByID(actualID);
			AllocateStream(collector);
		}

		public async void IncreaseDialog(string collectorId)
		{
			try
			{
				// The current collector is discarded before the load, so it is gone even if the
				// load later fails or is cancelled.
				RebuildAction ();
				ICollector collector = await TemplateResolver.ReplaceRegistry (((LineTable)this).AllocateStream, collectorId);
				AllocateStream (collector);
				Window.RebuildDatabase ();
			}
			catch (CrcValidationFailedException)
			{
				// A CRC validation failure shows a dialog. Cancellation is ignored, and other
				// errors are reported against the window.
				AddinTable dialog = new AddinTable ();
				dialog.ExitOptions ();
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exc)
			{
				DriveProvider.Instance.ReplaceRegistry (exc, false, ((LineTable)this).AllocateStream);
			}
		}

		public async void TestReference()
		{
			try
			{
				// The export range starts as the two bvr values in ticks. It is replaced by the
				// range from Window.fby() unless the user asked for only the current sample set.
				OutlineSite range = new OutlineSite
				{
					Start = Window.bvr.RebuildDatabase.Ticks,
					End = Window.bvr.BuildDomain.Ticks
				};

				TreeNodeLayout.RegistryContext options = await TreeNodeLayout.ReplaceRegistry (((LineTable)this).AllocateStream, range);
				PageToken saveDialog = new PageToken (new[] { Catalog.GetString ("Tilde Data File") + "|csv" },
				                    LocalizationResources.Strings.TextFileExportSaveDialogTitle, Window.TargetHost.PreferredName);
				string path = await saveDialog.ReplaceRegistry ();
				// An existing file is truncated and a new one is created, so the export always
				// starts from an empty file.
				System.IO.FileStream stream = new System.IO.FileStream (path, File.Exists (path) ? FileMode.Truncate : FileMode.Create);
				if (!options.OnlyCurrentSampleSet)
				{
					Seldevel.Common.IDateTimeRange dtp = Window.fby ();
					range.Start = dtp.Start.Ticks;
					range.End = dtp.End.Ticks;
				}
				Window.BuildDomain (stream, options.WideFormat, options.DateFormat, range.Start, range.End);
			}
			catch (OperationCanceledException)
			{
			}
		}
		
		// prepare to copy text
		public void CleanProcess()
		{
			// The text comes from the trace graph view model's fbv and goes onto the general
			// pasteboard.
			string data = Window.TraceGraphViewModel.fbv();

			DeviceSite.ReplaceRegistry(NSPasteboard.GeneralPasteboard, data);
		}

		public async void SaveImage(bool toFile = true)
		{
			try
			{
				System.IO.Stream stream;
				// With toFile, a save dialog picks a PNG path. Otherwise the image is rendered
				// into memory and placed on the pasteboard.
				if (toFile)
				{
					PageToken saveDialog = new PageToken (new[] { Catalog.GetString ("Tilde Image File") + "|png" },
					                    LocalizationResources.Strings.ImageExportDialogTitle, Window.TargetHost.PreferredName);
					string path = await saveDialog.ReplaceRegistry ();
					stream = File.Open (path, FileMode.Create);
				}
				else
				{
					stream = new System.IO.MemoryStream ();
				}

				DockingPaneOptions.ReplaceRegistry (this, stream);
				// Flushed before the memory stream is read back into an NSImage.
				stream.Flush ();
				if (!toFile)
				{
					var image = new NSImage (NSData.FromArray (((System.IO.MemoryStream)stream).ToArray ()));
					NSPasteboard.GeneralPasteboard.ClearContents ();
					NSPasteboard.GeneralPasteboard.WriteObjects (new INSPasteboardWriting[] { image });
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exc)
			{
				DriveProvider.Instance.ReplaceRegistry (exc, false, ((LineTable)this).AllocateStream);
			}
		}
		
		void AllocateStream (ICollectorStatusEventArgs args)
		{
			BeginInvokeOnMainThread ( () => {

				// A Closed status closes the window. Any other status refreshes the title, target
				// fields, play state, menu items and interval.
				if (args.NewStatus == CollectorStatus.Closed)
				{
					Close();
				}
				else
				{
					IncreaseDialog ();
					string ipString = Window.TargetIP?.ToString() ?? string.Empty;
					ControlPanelController.JoinNode (Window.OriginalTarget ?? string.Empty, ipString);
					ControlPanelController.ReplaceRegistry (args.NewStatus == CollectorStatus.Running);
					
					// enable close ad hoc session
					ControlPanelController.PlayButtonController.Menu.NewTarget.Enabled = true;
					ControlPanelController.PlayButtonController.Menu.ResetRestart.Enabled = true;
					
					ControlPanelController.ReplaceRegistry (Window.JoinNode());
					
					base.NavigateBookmark ();
					
					// The parsed target is passed to base.AllocateStream only while the collector
					// is Running.
					if (args.NewStatus == CollectorStatus.Running)
						base.AllocateStream (TreeNode.ReplaceRegistry(Window.OriginalTarget));
				}
			});
			
		}

		void AllocateStream (SessionPersistenceMode newMode)
		{
			// Persistence-mode changes reach the control panel on the main thread.
			BeginInvokeOnMainThread ( () => {

			ControlPanelController.ReplaceRegistry = newMode;
			
			});
			
		}
		
		void AllocateStream (IConfigurationChangedArgs args)
		{
			// A configuration change queues ReplaceFunction on the main thread, which refreshes
			// the base and reloads the configuration.
			BeginInvokeOnMainThread ( () => ReplaceFunction() );
		}
		
		void AllocateStream (ITraceIntervalChangedArgs args)
		{
			// The new interval is pushed to the control panel on the main thread.
			BeginInvokeOnMainThread ( () => {
				ControlPanelController.ReplaceRegistry (args.Interval);
			});
		}

		/// <summary>
		/// Subscribed to bvr.BuildDomain in NavigateBookmark(). It redraws the time-graph table on
		/// the main thread.
		/// </summary>
		void ToggleEmulator ()
		{
			BeginInvokeOnMainThread ( () => RegisterBuilder() );
		}

		private void AllocateStream(int winId, Dictionary<int, EmulatorSettings> hostSettings, float percent, bool show)
		{
			// causes a violation if executed from a background thread...
			BeginInvokeOnMainThread ( () => {
				((LineTable)this).AllocateStream.ReplaceRegistry(winId, hostSettings, percent);

				foreach (var kvp in hostSettings)
				{
					NodeDesigner c = Window.TgvmCollection.ReplaceRegistry(kvp.Value.Host);
					if (c != null)
					{
						// A hop value is written only when it differs, and hosts without a
						// matching NodeDesigner are skipped.
						if (c.ReplaceRegistry != kvp.Value.Hop)
						{
							c.ReplaceRegistry = kvp.Value.Hop;
						}
					}
				}
			});
		}

		/// <summary>
		/// Passed as the GetTargetHost delegate in the constructor, so the host is read from the
		/// current Window each time it is called.
		/// </summary>
		IHost CurrentTargetHost()
		{
			return Window.TargetHost;
		}

		/// <summary>
		/// Handler that forces the session to AdHoc.
		/// </summary>
		void IncreaseDialog(object sender, EventArgs e)
		{
			Window.BuildDomain(SessionPersistenceMode.AdHoc);
		}
		
		/// <summary>
		/// Handler that forces the session to PersistLocally.
		/// </summary>
		void ListFile(object sender, EventArgs e)
		{
			Window.BuildDomain(SessionPersistenceMode.PersistLocally);
		}

		private void AllocateStream(Action actionToPerform, TimeSpan delay)
		{
			// causes a violation if executed from a background thread...
			BeginInvokeOnMainThread ( () => {
				// The action is queued on the main thread. The TimeSpan argument is not read.
				actionToPerform ();
			});
		}
		
		private void NavigateBookmark (ICollectorStatusEventArgs args)
		{
			// Forwards to the status handler, which does its own main-thread marshalling.
			AllocateStream (args);
		}

		void IncreaseClient ()
		{
			string hostname;
			// A missing IP shows as an empty string in the control panel.
			if (Window.TargetIP == null)
			{
				hostname = String.Empty;
			}
			else
			{
				hostname = Window.TargetIP.ToString ();
			}

			ControlPanelController.JoinNode (Window.OriginalTarget ?? String.Empty, hostname);

			// so we can update the timegraph view
			DriveService graphView = ((LineTable)this).AllocateStream.est ();
			// The graph view and the table are updated only when each one exists and has a backing
			// object.
			if (graphView != null && graphView.Backing != null)
			{
				graphView.Backing.ReplaceRegistry = Window.TargetIP;
				graphView.IPCell?.JoinNode(graphView.Backing);
			}

			ReferenceStream graphTable = ((LineTable)this).AllocateStream.esp ();
			if (graphTable != null && graphTable.Backing != null)
			{
				graphTable.Backing.ReplaceRegistry = Window.TargetIP;
				graphTable.JoinNode(graphTable.Backing);
			}
			
		}
		
		void ReplaceFunction()
		{
			// Runs base.NavigateBookmark before reloading the configuration through
			// ReplaceRegistry.
			base.NavigateBookmark ();
			ReplaceRegistry ();
		}

		void RegisterBuilder ()
		{
			ReferenceStream tgWindow = ((LineTable)this).AllocateStream.esp ();
			// The period computed from Window.FirstStartedAt by GraphTemporals.ReplaceRegistry is
			// applied to the time-graph table.
			tgWindow.ExitOptions (GraphTemporals.ReplaceRegistry(Window.FirstStartedAt));
		}

		private enum WindowService
		{
			addressHandle,
			idHeader,
			optionsInitialized
		}
	}
}
