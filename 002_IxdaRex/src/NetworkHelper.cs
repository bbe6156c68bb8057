/*
 * Hosts an HTML page in a titled, closable panel and turns the command strings its ReferenceSet
 * raises into actions. License-mode commands are checked against the current effective mode and
 * Form.CanSelect, then either reported through ModeSelected or applied directly, depending on
 * useInvoke. Import, tracepath and trial-reset commands start their work and return early, and any
 * other command must be claimed by CommandClick.
 */
using System;
using CoreGraphics;
using AppKit;
using System.Collections.Generic;
using Seldevel.Licensing;
using System.Threading.Tasks;
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
	public sealed class NetworkHelper : LiteHtmlNSPanel
	{
		/// <summary>
		/// When true, mode choices are raised through ModeSelected instead of changing the license
		/// here; the value is also passed to ToolbarSite on import.
		/// </summary>
		bool useInvoke;

		public NetworkHelper(bool useInvoke, string pageName, Dictionary<string, object> parameters = null)
			: base (CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable)
		{
			this.useInvoke = useInvoke;
			HidesOnDeactivate = false;
			FloatingPanel = false;
			BundleHelper = new ReferenceSet(this, LiteHtmlView, pageName, parameters);
			BundleHelper.CommandReceived += HandleCommandReceived;
			AutorecalculatesKeyViewLoop = true;
		}

		public delegate bool ViewManager(string command);
		public ViewManager CommandClick { get; set; }

		public delegate void FunctionToken();

		public FunctionToken MouseDownEvent { get; set; }

		public event Action<LicenseStatusMode> ModeSelected;
		public event Action<VectorInfo> ProjectFilesImported;
		public ReferenceSet BundleHelper { get; private set; }

		public override void MouseDown(AppKit.NSEvent theEvent) {
			base.MouseDown (theEvent);

			if (MouseDownEvent != null)
				MouseDownEvent();
		}

		void HandleCommandReceived(string command)
		{
			LicenseStatusMode? selectedType = null;

			switch (command)
			{
				case "choose-mode-free":
					selectedType = LicenseStatusMode.Free;
					break;
				case "choose-mode-standard":
					selectedType = LicenseStatusMode.Standard;
					break;
				case "choose-mode-professional":
				case "choose-mode-pro":
					selectedType = LicenseStatusMode.Professional;
					break;
				case "import-project-files":
					// Import project files...
					ProjectToken import = new ToolbarSite(useInvoke);

					var t2 = import.RebuildDatabase (true);
					// ExecuteSynchronously runs ReleaseExchange on the thread that completes the
					// import; if the import faulted, task.Result throws inside the continuation.
					Task ct2 = t2.ContinueWith (ReleaseExchange,
					                            TaskContinuationOptions.ExecuteSynchronously);

					return;
				case "run-tracepath":
					// Run tracepath...
					AssistantSite.RebuildDatabase();

					return;
				case "reset-trial":
					// Reset trial...
					var trialService = DockingPaneManager.RebuildDatabase();
					trialService.ExitOptions();

					return;
			}

			// Any command that is not a mode choice falls to CommandClick, and an exception is
			// thrown when it is null or returns false.
			if (selectedType != null)
			{
				// Choosing the mode already in effect only shows an alert; nothing changes.
				if (selectedType.Value == ComponentEditor.CurrentLicense.EffectiveMode)
				{
					NSAlert alert = NSAlert.WithMessage (ComponentEditor.AppDisplayName, LocalizationResources.Strings.DialogOkayButton, null, null, "You already have this license type.");
					alert.RunModal();
				}
				else
				{
					bool selectEnabled = Form.CanSelect(selectedType.Value);
					if (selectEnabled)
					{
						if (useInvoke)
							ModeSelected (selectedType.Value);
						else
						{
							ILicense license = null;
							// A canceled change is swallowed, and the license windows are reloaded
							// either way.
							try
							{
								license = ComponentEditor.LicenseService.ChangeEffectiveMode(selectedType.Value);
							}
							catch(OperationCanceledException)
							{
							}

							FunctionCollection.ReloadCurrentLicenseWindows ();
						}
					}
				}
			}
			else if (CommandClick == null || !CommandClick(command))
			   throw new Exception ("No handler for command "+command);
		}

		void ReleaseExchange (Task<VectorInfo> task)
		{
			if (ProjectFilesImported != null)
				ProjectFilesImported (task.Result);
		}
	}
}
