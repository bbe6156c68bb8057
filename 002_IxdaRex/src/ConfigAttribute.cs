/*
 * A square-bezel push button that reports clicks through EnableFunction. Handler exceptions are
 * sent to ProcessSite.Instance.IncreaseConfig and do not escape the AppKit action. The button
 * raises IncreaseConfig and RebuildControl when it loses and gains focus.
 */
using System;
using AppKit;

namespace IxdaRex
{
	public sealed class ConfigAttribute : NSButton, StreamList
	{
		public ConfigAttribute() : base()
		{
			BezelStyle = NSBezelStyle.RegularSquare;
			this.Activated += OnActivated;
		}

		public NSControl NativeControl => this;

		public event DatabaseSerializer<ConfigAttribute> EnableFunction;

		private void OnActivated(object sender, EventArgs e)
		{
			try
			{
				EnableFunction?.Invoke(this);
			}
			catch (Exception exception)
			{
				ProcessSite.Instance.IncreaseConfig(exception);
			}
		}

		public override bool ResignFirstResponder()
		{
			// Raised before the base call, whatever that call returns.
			IncreaseConfig?.Invoke(this);
			return base.ResignFirstResponder();
		}

		public override bool BecomeFirstResponder()
		{
			RebuildControl?.Invoke(this);
			return base.BecomeFirstResponder();
		}

		public event DatabaseSerializer<StreamList> IncreaseConfig;

		public event DatabaseSerializer<StreamList> RebuildControl;
	}
}
