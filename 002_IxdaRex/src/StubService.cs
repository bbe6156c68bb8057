/*
 * Builds a PackageToken menu and a StreamStream item with the given title, and attaches the menu
 * as the item's submenu.
 */
using AppKit;

namespace IxdaRex
{
	public sealed class StubService
	{
		public StubService(string title)
		{
			this.Menu = new PackageToken(null, ProcessLoader.urlHeader);

			this.Stub = new StreamStream(title);
			this.Stub.Submenu = this.Menu;
		}

		public PackageToken Menu { get; private set; }

		public StreamStream Stub { get; private set; }
	}
}
