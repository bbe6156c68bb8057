using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using LocalizationResources;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxdaRex {
	/// <summary>
	/// Encapsulates a lot of the work of putting up a 
	/// progress overlay on top of another view.
	/// </summary>
	public sealed class OutlineDictionary {
		TemplateDictionary<bool> dialog;
		AppKit.NSProgressIndicator progressIndicator;
		AddinSite progressLabel;

		private OutlineDictionary (bool indeterminate, string title, NSWindow window) {
			FlippedView container;

			// The indeterminate (busy) view is quite different from the progress bar view
			if (indeterminate) {
				progressIndicator = new NSProgressIndicator (new CGRect(0, 0, 200, 40));
				progressIndicator.Style = NSProgressIndicatorStyle.Spinning;
				progressIndicator.StartAnimation (progressIndicator);
				container = new FlippedView () {
					Frame = new CGRect (0, 10, this.progressIndicator.Frame.Width, 50)
				};
			} else {
				// Bar mode runs from 0 to 100 to match the percentage written by the Progress
				// setter.
				progressIndicator = new NSProgressIndicator(new CGRect(10, 0, 180, 30));
				progressIndicator.MaxValue = 100;
				progressIndicator.MinValue = 0;
				progressIndicator.DoubleValue = 0;
				progressIndicator.Style = NSProgressIndicatorStyle.Bar;
				progressIndicator.Indeterminate = false;

				progressLabel = new AddinSite (LocalizationResources.Strings.ExportSaveProgressLabel);
				progressLabel.Frame = new CGRect (90, 30, 50, 20);

				container = new FlippedView () {
					Frame = new CGRect (0, 10, 200, 60)
				};
				container.AddSubview (this.progressLabel);
			}
			// Added in both modes, after the label in bar mode, so the indicator is the last
			// subview of the container.
			container.AddSubview (this.progressIndicator);
				
			dialog = new TemplateDictionary<bool>(window, container, title);
			// Started at construction, so the overlay is up as soon as the factory returns; the
			// task finishes when Cancel is pressed.
			this.ButtonResultTask = this.dialog.ReplaceRegistry (LocalizationResources.Strings.DialogCancelButton, true);
		}

		/// <summary>
		/// Gets the cancel token source.
		/// </summary>
		/// <value>The cancel token source.</value>
		public CancellationTokenSource CancelTokenSource { get { return this.dialog.CancelTokenSource; } }

		/// <summary>
		/// The task that will be returned when the user hits the Cancel button.
		/// </summary>
		/// <value>The button result task.</value>
		public Task ButtonResultTask { get; private set; }

		/// <summary>
		/// Sets progress to (the) specified (progress as a number between 0 and 100).
		/// </summary>
		public double Progress { 
			set {
				// Progress may be set from a background thread, so the indicator and label are
				// updated on the main thread.
				this.progressIndicator.BeginInvokeOnMainThread(delegate {
					this.progressIndicator.DoubleValue = value;
					// A value of 42.6 shows as 43 followed by the localized percent text. The
					// label only exists in bar mode.
					this.progressLabel.StringValue = Math.Round(value) + LocalizationResources.Strings.PercentThroughOperation;
				});
			}
		}

		/// <summary>
		/// Creates a progress overlay and puts it up on the given window.
		/// </summary>
		public static OutlineDictionary ReplaceRegistry (bool indeterminate, string title, NSWindow window = null) {
			return new OutlineDictionary (indeterminate, title, window);
		}

		private sealed class FlippedView : AppKit.NSView {
			public FlippedView () {
			}

			/// <summary>
			/// Flipped coordinates put the origin at the top left, so the y offsets above count
			/// downward from the top.
			/// </summary>
			public override bool IsFlipped {
				get {
					return true;
				}
			}
		}
	}
}
