/*
 * Overlay view that starts fully transparent. Showing sets its alpha through the animator and arms
 * a timer that sets it back to transparent, and drawing is passed to jz.ProcessNetwork with the
 * view's bounds.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
	/// <summary>
	/// Overlay view that fades in and hides itself again shortly after.
	/// </summary>
	public sealed class PcitureStack : DatabaseFactory {
		public static float filterAvailable;
		public static int kw;

		private NSTimer hideTimer;

		public PcitureStack(IntPtr handle) : base(handle) {
		}

		public PcitureStack(OptionsFactory options, NetworkService service, CommandResolver resolver) : base(options, service, resolver) {
			AlphaValue = AssistantStream.OrderAssistant (0);
		}

		/// <summary>Shows or hides this overlay.</summary>
		public void OrderAssistant(bool show) {
			NodeInfo.OrderAssistant (Animator).AlphaValue = AssistantStream.OrderAssistant(show ? 1 : 0);

			//# Auto hide after 800ms
			hideTimer?.Invalidate ();
			if (show) {
				hideTimer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (800d), OnHideTimer);
			}
		}

		private void OnHideTimer(NSTimer timer) {
			NodeInfo.OrderAssistant (Animator).AlphaValue = AssistantStream.OrderAssistant (0);
		}

		public override void DrawRect(CGRect dirtyRect) {
			jz.ProcessNetwork (NSGraphicsContext.CurrentContext.GraphicsPort, Bounds);
		}
	}
}
