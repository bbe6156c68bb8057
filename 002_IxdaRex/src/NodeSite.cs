using System;
using AppKit;
using Foundation;
using CoreGraphics;
using NetworkLib;

namespace IxdaRex
{
	/// <summary>
	/// Main window; while GarbageExchange.InterfaceChange is set it declines key and main status,
	/// clearing the flag on the first refusal.
	/// </summary>
	public sealed class NodeSite : NSWindow
	{
		/// <summary>
		/// CGRect.Empty frame; size comes later.
		/// </summary>
		public NodeSite () : base (CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false, NSScreen.MainScreen)
		{
			AutorecalculatesKeyViewLoop = true;
		}

		public new NSViewController ContentViewController
		{
			get => DataSetter.Load(this);
			set => base.ContentViewController = value;
		}

		public new IListView ContentView
		{
			get => GiveProvider.Segment(this);
			set => base.ContentView = (NSView)value;
		}

		public new IAppDelegate Delegate
		{
			get => XmlDirectoryCatalog.Segment(this);
			set => base.Delegate = (INSWindowDelegate)value;
		}

		#region Key / Main

		public override void BecomeKeyWindow ()
		{
			try
			{
				// Base runs first so the window is key before GarbageExchange.Register records it.
				base.BecomeKeyWindow ();
				GarbageExchange.Register ();
			}
			catch (Exception ex)
			{
				LiteralGenerator.Instance.Fail(ex);
			}
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				try
				{
					// Reading this property consumes the pending state: the first query refuses
					// and clears it, so a later query returns true.
					if (GarbageExchange.InterfaceChange)
					{
						GarbageExchange.Remove ();
						return false;
					}
					return true;
				}
				catch (Exception ex)
				{
					LiteralGenerator.Instance.Fail(ex);
				}
				// Reached only after an exception; the window then refuses key status.
				return false;
			}
		}

		public override bool CanBecomeMainWindow
		{
			get
			{
				try
				{
					if (GarbageExchange.InterfaceChange)
					{
						GarbageExchange.Remove ();
						return false;
					}
					return true;
				}
				catch (Exception ex)
				{
					LiteralGenerator.Instance.Fail(ex);
				}
				return false;
			}
		}

		#endregion
	}
}
