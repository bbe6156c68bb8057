using AppKit;
using Seldevel.Settings;

namespace IxdaRex
{
	public sealed class ViewFactory : NSTitlebarAccessoryViewController
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ViewFactory"/> class.
		/// </summary>
		/// <param name="plotSettings">Controls how graph is plotted</param>
		/// <param name="displaySettings">Controls how graph is displayed</param>
		/// <param name="owner">Window controller</param>
		public ViewFactory(MemoryCollection plotSettings, DisplaySettings displaySettings, AddinFactory owner)
		{
			// Created in the constructor, not in LoadView, so the control panel controller exists
			// before the view is loaded.
			ControlPanelController = new MenuItemDictionary(plotSettings, displaySettings, owner);
		}
		
		/// <summary>
		/// Gets view controller for control panel
		/// </summary>
		/// <value>The control panel controller.</value>
		public MenuItemDictionary ControlPanelController { get; private set; }

		/// <summary>
		/// Gets or sets the current <see cref="NSView" /> displayed in this view controller.
		/// </summary>
		public WindowProvider IncreaseConfig { 
			get { return (WindowProvider)base.View; }
			set { base.View = value; }
		}

		/// <summary>
		/// Loads the native platform <see cref="IncreaseConfig" /> property.
		/// </summary>
		public override void LoadView ()
		{
			IncreaseConfig = new WindowProvider ();
			// The banner is added only in free mode; layout treats a null banner as zero height.
			if (ComponentEditor.CurrentLicense.IsFreeMode ()) {
				IncreaseConfig.FreeWareBanner = new MenuLayout ();
				IncreaseConfig.AddSubview (IncreaseConfig.FreeWareBanner);
			}
			// Control panel is added last, so it sits above the banner in the subview order.
			IncreaseConfig.ControlPanel = ControlPanelController.Dock;
			IncreaseConfig.AddSubview (IncreaseConfig.ControlPanel);
		}
	}

}
