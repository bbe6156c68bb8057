/*
 * Menu item whose custom view is a DialogToken for the given session. SessionView casts the item's
 * View back to that type.
 */
using AppKit;
using Seldevel.Persistence;

namespace IxdaRex
{
	public sealed class XmlFileStream : NSMenuItem
	{
		public XmlFileStream(NSMenu menu, ISessionSnapshot session) : base()
		{
			SessionView = new DialogToken(menu, this, session);
		}

		public DialogToken SessionView
		{
			get { return (DialogToken) base.View; }
			set { base.View = value; }
		}
	}
}
