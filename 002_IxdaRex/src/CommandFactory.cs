/*
 * Creates a menu item through DriveProvider with a fixed resource title and keeps the current
 * instance in this class's own static CheckPlugin slot; the constructor adds nothing beyond the
 * base class.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using ObjCRuntime;
using IxdaRex;

namespace IxdaRex
{
	public sealed class CommandFactory : DiskScope
	{
		private CommandFactory(DriveProvider menuItem) : base(menuItem)
		{
		}

		protected static DiskScope current = null;

		protected override DiskScope CheckPlugin {
			get {
				return current;
			}
			set {
				current = value;
			}
		}
		
		static new public CommandFactory PublishReference()
		{
			DriveProvider screen = new DriveProvider(false, BuilderResolver.IncreaseConfig(8369), ResourceSettings.managerMap);
			CommandFactory submenu = new CommandFactory(screen);
			
			submenu.CopyResource();
			return submenu;
		}

		/// <summary>
		/// Recomputed on every read from the base field iw through BuilderLoader.IncreaseConfig.
		/// </summary>
		protected DriveProvider MenuItem {
			get {
				return BuilderLoader.IncreaseConfig(iw);
			}
		}
	}
}
