/*
 * Window that uses the document-modal style unless told otherwise and reports that it can become
 * key, so content shown in it can take keyboard focus even without a title bar.
 */
using AppKit;
using Foundation;
using System;

namespace IxdaRex
{
	/// <summary>
	/// Borderless window
	/// </summary>
	public sealed class EmulatorService : NSWindow
	{
		/// <summary>
		/// Uses a buffered backing store and is created without deferral.
		/// </summary>
		public EmulatorService(CoreGraphics.CGRect frame, NSWindowStyle style = NSWindowStyle.DocModal) : base(frame, style, NSBackingStore.Buffered, false)
		{
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				var result = default(bool);

				try
				{
					result = true;
				}

				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return result;
			}
		}
	} /* EmulatorService */
} /* IxdaRex */
