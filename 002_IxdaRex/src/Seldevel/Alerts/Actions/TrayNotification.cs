using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using IxdaRex;
using LocalizationResources;
using MetaUI;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// An alert action for performing system tray notifications.
	/// </summary>
	public class TrayNotification : AlertAction
	{
		/// <summary>
		/// Records whether this action turned the icon red, so stopping resets only an icon that
		/// this action changed.
		/// </summary>
		bool _hasRegisteredRedIcon;

		/// <summary>
		/// Initializes a new instance of the <see cref="Seldevel.Alerts.Actions.TrayNotification"/> class.
		/// </summary>
		public TrayNotification ()
		{
			// Configured to always be called, so this action can react to Cleared as well as
			// Triggered.
			StateTrigger = ConditionStateTrigger.AlwaysNotifyAction;
		}

		/// <summary>
		/// Gets the type ID of the action.
		/// </summary>
		/// <value>The type ID.</value>
		public override string TypeID {
			get {
				return Strings.AlertActionTrayNotificationTypeID;
			}
		}

		/// <summary>
		/// Gets the type name of the action.
		/// </summary>
		/// <value>The name of the type.</value>
		public override string TypeName {
			get {
				return Strings.AlertActionTrayNotificationTypeName;
			}
		}

		public override bool ClientSide {
			get {
				return true;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the tray icon should change to red.
		/// </summary>
		/// <value><c>true</c> if should change icon red; otherwise, <c>false</c>.</value>
		[Setting("true", ProductOS.NotSpecified, true)]
		public bool ChangeIconRed {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether a message popup should be displayed.
		/// </summary>
		/// <value><c>true</c> if a message popup should be displayed; otherwise, <c>false</c>.</value>
		[Setting("true", ProductOS.NotSpecified, true)]
		public bool ShouldPopupMessage {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the message template which to be displayed for the message popup.
		/// </summary>
		/// <value>The message template.</value>
		[Setting("Alert on {{Host.PreferredName}}", ProductOS.NotSpecified, true)]
		public string PopupMessageTemplate {
			get;
			set;
		}

		/// <summary>
		/// Supplied by the client UI; it must be set before the action runs or a call will throw.
		/// </summary>
		public delegate void PerformTrayNotificationDelegate (string title, string message, bool showRedIcon);

		[MetaUI.MetaSettingIgnore]
		public PerformTrayNotificationDelegate PerformTrayNotification {
			get; set;
		}

		public delegate void PerformTrayIconChangeDelegate (bool makeRed);

		[MetaUI.MetaSettingIgnore]
		public PerformTrayIconChangeDelegate PerformTrayIconChange {
			get; set;
		}

		public override void PerformAction (FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			if (state == FileDictionary.timerPosition) {
				// Acts only on the transition into Triggered, not on every trace while the alert
				// stays triggered.
				if (didChange) {
					if (ChangeIconRed) {
						_hasRegisteredRedIcon = true;
						PerformTrayIconChange (true);
					}
					
					if (ShouldPopupMessage) {
						string message = CreateAlertMessage ();
						string title = string.Format (Strings.AlertNameTitleParameterizedFormat, Alert.Name);
						SendTrayNotification (title, message, ChangeIconRed);
					}
				}
			} else if (state == FileDictionary.categoryInstance && didChange) {
				// The icon is reset only if this action is configured to change it, matching the
				// Triggered branch.
				if (ChangeIconRed) {
					_hasRegisteredRedIcon = false;
					PerformTrayIconChange (false);
				}
			}
		}
		
		void SendTrayNotification (string title, string message, bool showRedIcon)
		{
			PerformTrayNotification (title, message, showRedIcon);
		}
		
		private string CreateAlertMessage ()
		{
			return RenderTemplate (PopupMessageTemplate);
		}
		
		public override string PerformTestAlert ()
		{
			string title = Strings.TestAlert;
			string message = Strings.TestAlertNoPopEnabled;
			
			// The popup message takes priority; otherwise the text explains what the test showed.
			if (ShouldPopupMessage) {
				message = CreateAlertMessage ();
			} else if (ChangeIconRed) {
				message = Strings.TestAlertMessageIconInspection;
			}

			SendTrayNotification (title, message, ChangeIconRed);
			return null;
		}
		
		protected override void PerformStart ()
		{
		}
		
		protected override void PerformStop ()
		{
			if (_hasRegisteredRedIcon) {
				// Leaves no red icon behind once the action stops.
				PerformTrayIconChange (false);
			}
		}

		public override void StubPerformAction (FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			LastPerformResultDescription = Strings.TrayNotification;
		}

	}
}
