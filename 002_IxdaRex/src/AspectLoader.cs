/*
 * An AppKit view that adds only one behaviour: it reports a flipped coordinate system, so its
 * origin is the top-left corner and y grows downward.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreText;
using IxdaRex.Mac;

namespace IxdaRex
{
	public sealed class AspectLoader : NSView
	{

		public AspectLoader ()
		{ }

		public AspectLoader (CGRect frame) : base (frame)
		{

		}

		#region Override Properties

		public override bool IsFlipped {
			get {
				bool flipped = default (bool);
				try {
					flipped = true;
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return flipped;
			}
		}
		#endregion
	}
}
