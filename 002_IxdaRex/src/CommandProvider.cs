/*
 * A menu item for one session snapshot, whose custom view is a DiskType built from it.
 */
using AppKit;
using Seldevel.Persistence;

namespace IxdaRex
{
	public sealed class CommandProvider : NSMenuItem
	{
		public CommandProvider (NSMenu menu, ISessionSnapshot session)
		{
			View = new DiskType (menu, this, session);
		}

		public new DiskType View
		{
			get { return (DiskType)base.View; }
			set { base.View = value; }
		}
	}
}
