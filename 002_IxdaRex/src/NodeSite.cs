/*
 * An AppKit window that is titled, closable, miniaturizable and resizable, with typed accessors
 * for its content view controller and delegate. Exceptions thrown by the base key-window handling
 * are passed to ProcessSite.Instance.IncreaseConfig instead of leaving the override.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxdaRex
{
	/// <summary>
	/// Main window of a trace or summary; its delegate reports close requests and its content is
	/// the window's MemoryEventArgs.
	/// </summary>
	public sealed class NodeSite : NSWindow
	{
		/// <summary>
		/// The frame starts as CGRect.Empty on the main screen.
		/// </summary>
		public NodeSite () : base (CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false, NSScreen.MainScreen)
		{
			AutorecalculatesKeyViewLoop = true;
		}

		public new MemoryEventArgs ContentViewController
		{
			// A controller of another type assigned through the base property makes this cast
			// throw InvalidCastException.
			get => (MemoryEventArgs)base.ContentViewController;
			set => base.ContentViewController = value;
		}

		public new LineSettings Delegate
		{
			get => (LineSettings)base.Delegate;
			set => base.Delegate = value;
		}

		#region Key / Main

		public override void BecomeKeyWindow ()
		{
			try
			{
				base.BecomeKeyWindow ();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				try
				{
					// Always true, so the window can take key status.
					return true;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}
				return false;
			}
		}

		public override bool CanBecomeMainWindow
		{
			get
			{
				try
				{
					return true;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}
				return false;
			}
		}

		#endregion
	}
}
