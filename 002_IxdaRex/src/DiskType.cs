/*
 * Menu item view for a session snapshot: the base receives its TargetDescription and DisplayDate,
 * and Session keeps the snapshot.
 */
using AppKit;
using Seldevel.Persistence;
using Seldevel.Persistence.Models;

namespace IxdaRex
{
	public sealed class DiskType : RegistryAttribute
	{
		public DiskType (NSMenu menu, NSMenuItem item, ISessionSnapshot session)
			: base(menu, item, session.TargetDescription, session.DisplayDate)
		{
			Session = session;
		}

		public ISessionSnapshot Session
		{
			get;
			protected set;
		}
	}
}
