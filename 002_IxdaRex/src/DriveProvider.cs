/*
 * HTML-rendered panel whose DomainToken helper raises custom commands. OnCommand maps known
 * commands to a license mode, starts an activation, or runs another action. Anything else goes to
 * CommandClick and throws if left unhandled. A mode change is confirmed first, then either raised
 * through ModeChangeRequested on the main panel or applied directly through the license service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using LiteHtmlSharp.Mac;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class DriveProvider : LiteHtmlNSPanel
	{
		/// <summary>
		/// The base starts with an empty frame and placeholder HTML. DomainToken then supplies the
		/// content from xaml and parameters.
		/// </summary>
		public DriveProvider(bool isMain, string xaml, Dictionary<string, object> parameters = null) : base(CoreGraphics.CGRect.Empty, DomainToken.DummyHTML)
		{
			this.isMain = isMain;
			HidesOnDeactivate = false;
			FloatingPanel = false;

			BundleHelper = new DomainToken(this, base.LiteHtmlView, xaml, parameters);
			BundleHelper.RequestedCustom += OnCommand;
			AutorecalculatesKeyViewLoop = true;
		}

		readonly bool isMain;

		public AssemblyDictionary CommandClick
		{
			get; set;
		}

		public DeviceInfo MouseDownEvent
		{
			get; set;
		}

		public event Action<LicenseStatusMode> ModeChangeRequested;

		public event Action<IconDesigner> ActivationCompleted;

		public DomainToken BundleHelper
		{
			get; private set;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);

			if (MouseDownEvent != null)
			{
				MouseDownEvent();
			}
		}

		private void OnCommand(string command)
		{

			LicenseStatusMode? mode = null;
			// mode is passed by reference, so this call can preset it. A matching command below
			// overrides it.
			AspectManager.IncreaseConfig(ref mode);

			if (command != null)
			{
				if (command.Equals(BuilderResolver.IncreaseConfig(7292)))
				{
					mode = LicenseStatusMode.Free;
				}
				else if (command.Equals(BuilderResolver.IncreaseConfig(7309)))
				{
					mode = LicenseStatusMode.Standard;
				}
				else if (command.Equals(BuilderResolver.IncreaseConfig(7334)) || command.Equals(BuilderResolver.IncreaseConfig(7349)))
				{
					mode = LicenseStatusMode.Professional;
				}
				else if (command.Equals(BuilderResolver.IncreaseConfig(7382)))
				{
					// The continuation runs on the thread that completes the task. The early
					// return skips all mode handling.
					var task = ((BuilderStream)new ClientInvoker(isMain)).PublishReference(true);
					task.ContinueWith(OnActivationCompleted, TaskContinuationOptions.ExecuteSynchronously);
					return;
				}
				else if (command.Equals(BuilderResolver.IncreaseConfig(7417)))
				{
					CommandFactory.PublishReference();
					return;
				}
			}

			if (mode.HasValue)
			{
				// If the requested mode is already in effect, only a message is shown and nothing
				// changes.
				if (mode.Value == ComponentEditor.CurrentLicense.EffectiveMode)
				{
					nint DialogResult = NSAlert.WithMessage(ComponentEditor.AppDisplayName, LocalizationResources.Strings.DialogOkayButton, null, null, BuilderResolver.IncreaseConfig(7452)).RunModal();
				}

				else
				{
					// A false result leaves the license untouched.
					bool confirmed = ProjectEditor.IncreaseConfig(mode.Value);

					if (confirmed)
					{
						if (isMain)
						{
							// The main panel needs a subscriber here; with none, this call throws.
							ModeChangeRequested(mode.Value);
						} else {
							var license = ComponentEditor.LicenseService.ChangeEffectiveMode(mode.Value);
						}
					}
				}
			}

			else if (CommandClick == null || !CommandClick(command))
			{
				// Reached when no mode was set and CommandClick is missing or returns false. The
				// message includes the command text.
				throw new Exception(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(7509), command));
			}
		}

		private void OnActivationCompleted(Task<IconDesigner> t)
		{

			if (ActivationCompleted != null)
			{
				// Result rethrows if the activation task faulted.
				ActivationCompleted(t.Result);
			}
		}

		/// <summary>
		/// Returns true when the command was handled.
		/// </summary>
		public delegate bool AssemblyDictionary(string command);
		public delegate void DeviceInfo();
	}
}
