using System;
using AppKit;

namespace IxdaRex
{
	/// <summary>
	/// Controller of the alert pane toggle; VisibilityChanged reports the new state when the user
	/// clicks the toggle.
	/// </summary>
	public sealed class DomainSite : NSViewController
	{
		public DiskAttribute IncreaseConfig
		{
			get { return (DiskAttribute)View; }
			set { View = value; }
		}

		public event Action<bool> VisibilityChanged;

		public override void LoadView ()
		{
			IncreaseConfig = new DiskAttribute ();
			IncreaseConfig.ToggleButton.Activated += OnToggleActivated;
		}

		void OnToggleActivated (object sender, EventArgs e)
		{
			try {
				VisibilityChanged?.Invoke (IncreaseConfig.ToggleButton.State == NSCellStateValue.On);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
