/*
 * A button that refuses first-responder status, so it never takes keyboard focus.
 */
using ObjCRuntime;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class NetworkTableGroup : NSButton
	{
		public NetworkTableGroup ()
		{
		}
		public override bool AcceptsFirstResponder ()
		{
			return false;
		}
	}
}
