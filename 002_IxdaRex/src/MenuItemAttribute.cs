/*
 * Lays out the contact part of the support ticket form, stacked top to bottom: a note, a name row,
 * an email row, a message caption, a details field and a closing note. A running y value is
 * recomputed with LineFactory.IncreaseConfig after each row. IsFlipped returning true means y is
 * measured from the top. Name and email are prefilled from PlatformSettings. OptionsLoader later
 * reads all three text fields, requires name and email, and saves those two back.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using Newtonsoft.Json;

namespace IxdaRex {
	public sealed class MenuItemAttribute : NSView {
		private EmulatorDesigner emailNoteLabel;

		private EmulatorDesigner nameLabel;

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private NSTextField nameField;

		private EmulatorDesigner emailLabel;

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private NSTextField emailField;

		private EmulatorDesigner messageLabel;

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private NSTextField errorDetailsField;

		private EmulatorDesigner submissionNoteLabel;

		public MenuItemAttribute(CGRect frame) : base(frame) {
			// Rows begin at the frame's own Y and the labels use frame.X, so placement follows the
			// frame passed in.
			var y = frame.Y;

			emailNoteLabel = new EmulatorDesigner(LocalizationResources.Strings.SupportTicketDialogEmailNote);
			emailNoteLabel.Frame = new CGRect(frame.X, y, frame.Width, ComponentProvider.IncreaseConfig(25f));
			AddSubview(emailNoteLabel);

			y = LineFactory.IncreaseConfig(y, ComponentProvider.IncreaseConfig(25f));

			nameLabel = new EmulatorDesigner(LocalizationResources.Strings.SupportTicketDialogNameHint);
			// The label's y is derived from y and a value from 4, while the field on the same row
			// uses y unchanged, so the two are offset vertically within the row.
			nameLabel.Frame = new CGRect(frame.X, LineFactory.IncreaseConfig(y, WindowLayout.IncreaseConfig(4)), ComponentProvider.IncreaseConfig(100f), ComponentProvider.IncreaseConfig(25f));
			AddSubview(nameLabel);

			NameField = new NSTextField { Editable = true, Enabled = true };
			var nameSettings = ComponentEditor.PlatformSettings;
			// Null-conditional access means missing settings leave the field empty instead of
			// throwing; the email field below does the same.
			var savedName = nameSettings?.SupportTicketName;
			NameField.StringValue = savedName ?? string.Empty;
			// The field's x comes from the 100f value that is also the label width, and its width
			// comes from the frame width and that same value, so label and field share one row.
			NameField.Frame = new CGRect(ComponentProvider.IncreaseConfig(100f), y, DialogEditor.IncreaseConfig(frame.Width, ComponentProvider.IncreaseConfig(100f)), WindowLayout.IncreaseConfig(22));
			AddSubview(NameField);

			y = LineFactory.IncreaseConfig(y, ComponentProvider.IncreaseConfig(25f));

			emailLabel = new EmulatorDesigner(LocalizationResources.Strings.SupportTicketDialogEmailHint);
			emailLabel.Frame = new CGRect(frame.X, LineFactory.IncreaseConfig(y, WindowLayout.IncreaseConfig(4)), ComponentProvider.IncreaseConfig(100f), ComponentProvider.IncreaseConfig(25f));
			AddSubview(emailLabel);

			EmailField = new NSTextField { Editable = true, Enabled = true };
			var emailSettings = ComponentEditor.PlatformSettings;
			EmailField.StringValue = emailSettings?.SupportTicketEmail ?? string.Empty;
			EmailField.Frame = new CGRect(ComponentProvider.IncreaseConfig(100f), y, DialogEditor.IncreaseConfig(frame.Width, ComponentProvider.IncreaseConfig(100f)), WindowLayout.IncreaseConfig(22));
			AddSubview(EmailField);

			y = LineFactory.IncreaseConfig(y, ComponentProvider.IncreaseConfig(25f));

			messageLabel = new EmulatorDesigner(LocalizationResources.Strings.SupportTicketDialogBodyMessageHint);
			messageLabel.Frame = new CGRect(frame.X, LineFactory.IncreaseConfig(y, WindowLayout.IncreaseConfig(4)), frame.Width, ComponentProvider.IncreaseConfig(25f));
			AddSubview(messageLabel);

			// From here y follows the caption's actual bottom edge rather than a fixed step, and
			// after the details field it follows that field's bottom, so resizing either one moves
			// everything below it.
			y = messageLabel.Frame.Bottom;

			// Unlike the name and email fields, this one gets a ConfigLayout delegate and no
			// explicit Editable or Enabled settings; OptionsLoader sends its text as the ticket's
			// error details.
			ErrorDetailsField = new NSTextField { Delegate = new ConfigLayout() };
			ErrorDetailsField.Frame = new CGRect(frame.X, LineFactory.IncreaseConfig(y, WindowLayout.IncreaseConfig(4)), frame.Width, WindowLayout.IncreaseConfig(66));
			AddSubview(ErrorDetailsField);

			y = LineFactory.IncreaseConfig(ErrorDetailsField.Frame.Bottom, WindowLayout.IncreaseConfig(20));

			submissionNoteLabel = new EmulatorDesigner(LocalizationResources.Strings.SupportTicketDialogSubmissionNote);
			submissionNoteLabel.Frame = new CGRect(frame.X, y, frame.Width, WindowLayout.IncreaseConfig(0));
			AddSubview(submissionNoteLabel);
		}

		public override bool IsFlipped {
			get {
				var flipped = default(bool);

				try {
					flipped = true;
				}
				catch (System.Exception exception) {
					ProcessSite.Instance.IncreaseConfig(exception);
				}
				return flipped;
			}
		}

		/// <summary>
		/// NameField, EmailField and ErrorDetailsField have private setters, so only the
		/// constructor assigns them; callers read StringValue from them when the ticket is
		/// submitted.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		public NSTextField NameField {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return nameField;
			}
			[System.Diagnostics.DebuggerStepThrough]
			private set {
				nameField = value;
			}
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		public NSTextField EmailField {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return emailField;
			}
			[System.Diagnostics.DebuggerStepThrough]
			private set {
				emailField = value;
			}
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		public NSTextField ErrorDetailsField {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return errorDetailsField;
			}
			[System.Diagnostics.DebuggerStepThrough]
			private set {
				errorDetailsField = value;
			}
		}
	}
}
