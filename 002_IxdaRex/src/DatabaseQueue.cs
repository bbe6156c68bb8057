/*
 * A BuilderStream built from BuilderResolver string 8742 that adds only its own static CheckPlugin
 * slot.
 */
using AppKit;

namespace IxdaRex
{
	public sealed class DatabaseQueue : BuilderStream
	{
		public DatabaseQueue () : base (BuilderResolver.IncreaseConfig (8742), true)
		{
		}

		protected static DiskScope managerMap = null;
		protected override DiskScope CheckPlugin { get { return managerMap; } set { managerMap = value; } }
	}
}
