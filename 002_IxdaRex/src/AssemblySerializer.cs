/*
 * Pairs a titled MemoryInvoker with an OutlineResolver submenu whose query sorts by DisplayDate in
 * descending order.
 */
using AppKit;
using Seldevel.Persistence;
using Seldevel.Persistence.Queries;

namespace IxdaRex
{
	public sealed class AssemblySerializer
	{
		public AssemblySerializer (string title)
		{
			Menu = new OutlineResolver (null, q => q.Descending(x => x.DisplayDate));
			Stub = new MemoryInvoker (title);
			// Attaches Menu as Stub's submenu.
			Stub.Submenu = Menu;
		}

		public OutlineResolver Menu
		{
			get;
			private set;
		}

		public MemoryInvoker Stub
		{
			get;
			private set;
		}
	}
}
