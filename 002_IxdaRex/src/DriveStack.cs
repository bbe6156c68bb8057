/*
 * A titled, closable, resizable window that holds one 30×30 button. Pressing the button logs a
 * message and calls PerformClose. The WindowShouldClose delegate logs and returns false, so both
 * that close and a title-bar close are refused before WillClose is raised.
 */
using System;

using Seldevel.Licensing;

using Foundation;
using AppKit;
using CoreGraphics;
using IxdaRex;
using LocalizationResources;
using ScreenResources;
using ObjCRuntime;

namespace IxdaRex
{
	public sealed class DriveStack : NSWindow
	{
		/// <summary>
		/// CGRect.Empty gives the window no initial size, and defer false makes AppKit create its
		/// window device at once.
		/// </summary>
		public DriveStack() : base(CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false)
		{
			var newProjectButton = new NSButton(new CGRect(0, 0, 30, 30));
			newProjectButton.Activated += OnButtonActivated;
			this.ContentView.AddSubview(newProjectButton);

			this.WindowShouldClose = ShouldClose;
			this.WillClose += OnWillClose;
		}

		void OnWillClose(object sender, EventArgs e)
		{
			try
			{
				Console.WriteLine(BuilderResolver.IncreaseConfig(8398));
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
		
		void OnButtonActivated(object sender, EventArgs e)
		{
			try
			{
				Console.WriteLine(BuilderResolver.IncreaseConfig(8419));
				PerformClose(this);
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		private bool ShouldClose(NSObject window)
		{
			Console.WriteLine(BuilderResolver.IncreaseConfig(8438));
			return false;
		}
	}
}
