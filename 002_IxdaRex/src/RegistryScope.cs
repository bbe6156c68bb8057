/*
 * A menu with a reset item, a separator and a new-target item, each marked with an ImageProvider
 * number. Turning off automatic enabling makes the Enabled flags set here stick, so both action
 * items stay disabled until other code enables them.
 */
using AppKit;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class RegistryScope : DialogTree
	{
		public RegistryScope ()
		{
			Menu.AutoEnablesItems = false;
			// Field initializers have already created both items by the time this runs.
			ResetRestart.Enabled = false;
			NewTarget.Enabled = false;
		}

		MemoryInvoker resetRestart = new MemoryInvoker (Strings.PlayButtonMenuReset);
		[ImageProvider(8)]
		public MemoryInvoker ResetRestart {
			get {
				return resetRestart;
			}
			private set {
				resetRestart = value;
			}
		}
		
		NSMenuItem separator1 = NSMenuItem.SeparatorItem;
		[ImageProvider(11)]
		public NSMenuItem Seperator1 {
			get {
				return separator1;
			}
			private set {
				separator1 = value;
			}
		}
		
		MemoryInvoker newTarget = new MemoryInvoker (Strings.PlayButtonMenuNewTarget);
		[ImageProvider(14)]
		public MemoryInvoker NewTarget {
			get {
				return newTarget;
			}
			private set {
				newTarget = value;
			}
		}
	}
}
