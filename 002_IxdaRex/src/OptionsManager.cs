using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Share;

namespace IxdaRex
{
	/// <summary>
	/// Host panel.
	/// </summary>
	public sealed class OptionsManager : NSMenuItem
	{
		public OptionsManager(NSMenu menu, ShareEntry entry) : base()
		{
			// The view is built before Entry is set, so it gets the entry from the argument and
			// not from this property.
			View = new AddinFactory(menu, this, entry);
			Entry = entry;
		}

		/// <summary>
		/// Gets the host.
		/// </summary>
		/// <value>The host.</value>
		public ShareEntry Entry { get; }

		/// <summary>
		/// Gets the panel.
		/// </summary>
		/// <value>The panel.</value>
		public new AddinFactory View
		{
			// Returns null if some other view type was set through the base property.
			get => base.View as AddinFactory;
			set => base.View = value;
		}
	}
}
