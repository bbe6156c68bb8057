/*
 * A 300 by 20 point view holding a determinate progress bar that runs from 0 to 100 and fills the
 * view.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class ProcessQueue : NSView
	{
		#region Private Fields

		private NSProgressIndicator progressIndicator;

		#endregion

		#region Constructors

		public ProcessQueue()
		{
			Frame = new CGRect(0f, 0f, 300f, 20f);


			this.progressIndicator = new NSProgressIndicator()
			{
				Indeterminate = false,
				MinValue = 0,
				MaxValue = 100,
				Frame = this.Frame,
			};


			this.AddSubview(this.progressIndicator);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Flipped coordinates put the origin at the top left.
		/// </summary>
		public override bool IsFlipped
		{
			get
			{
				try
				{
					return true;
				}
				catch (Exception error)
				{
					ProcessSite.Instance.IncreaseConfig(error);
					return false;
				}
			}
		}

		#endregion

		#region Public Methods

		public void IncreaseConfig(float value)
		{
			// Hops to the main thread, so callers such as background progress events can pass
			// values directly.
			this.InvokeOnMainThread(() => this.progressIndicator.DoubleValue = value);
		}

		#endregion
	}
}
