/*
 * Pairs a menu item built from xml with a new empty submenu. The stub is what gets added to a
 * parent menu, and Menu receives the entries.
 */
using AppKit;

namespace IxdaRex
{
	public sealed class SelectionResolver
	{
		public SelectionResolver(string xml)
		{
			Menu = new SymbolDesigner(null, null);
			Stub = new SelectionTree(xml);
			Stub.Submenu = Menu;
		}

		public SymbolDesigner Menu
		{
			get; private set;
		}

		public SelectionTree Stub
		{
			get; private set;
		}
	}
}
