using System;
using System.CodeDom.Compiler;
using Foundation;
using AppKit;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class LineStack : NSWindowDelegate
	{
		public event Action Closed;

		public event Action BeforeClosed;

		public event Action CloseRequested;

		public bool AllowWindowClose { get; set; }

		public bool WillCloseCalled { get; private set; }

		public override bool WindowShouldClose(NSObject sender)
		{
			Action closeRequested = CloseRequested;
			if (!AllowWindowClose && closeRequested != null)
			{
				closeRequested();
				return false;
			}
			return true;
		}

		public override void WillClose(NSNotification notification)
		{
			WillCloseCalled = true;
			BeforeClosed?.Invoke();
			Closed?.Invoke();
		}
	}
}
