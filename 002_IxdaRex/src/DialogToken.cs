/*
 * Menu item view bound to a session snapshot. It feeds the snapshot's target description and
 * display date to the base and keeps the snapshot for later lookup.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Persistence;

namespace IxdaRex
{
	public sealed class DialogToken : TreeNodeHelper
	{
		public DialogToken(NSMenu menu, NSMenuItem item, ISessionSnapshot session) : base(menu, item, session.TargetDescription, session.DisplayDate)
		{
			Session = session;
		}

		public ISessionSnapshot Session
		{
			get; protected set;
		}
	}
}
