/*
 * Lays out a toolbar from left to right: play button, an optional mode icon, a target field with a
 * status line, two 60-point-high panels, optional configuration controls, a legend, and an
 * optional rotated sidebar button. Visibility depends on the toolbar mode, the license checks and
 * the number of stored configurations. The target field's width is whatever is left after the
 * fixed widths, kept between 220 and 630 points.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using Settings = Seldevel.Settings;

namespace IxdaRex
{
    public sealed class DomainType : NSView
    {
        public CommandEditor PlayButton;
        public OutlineEventArgs ModeIcon;
        public NSView TargetView;
        public LineSet TargetStatus;
        public ClientTree IntervalView;
        public ClientTree FocusView;
        public DirectoryList LegendView;
        public DiskAttribute SidebarButton;

		public PackageStack ConfigComboBox { get; set; }

		public EmulatorDesigner ConfigTextLabel { get; set; }

		public MemoryCollection ToolbarMode;

		public DomainType (MemoryCollection mode)
		{
			ToolbarMode = mode;
		}

		public override bool IsFlipped {
			get {
				try {
					return true;
				} catch(Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return false;
			}
		}

		public override void Layout ()
		{
			try {
				base.Layout ();
				// The mode icon appears only when the toolbar mode is categoryInstance and
				// IsProMode is true.
				bool showModeIcon = (ToolbarMode == MemoryCollection.categoryInstance) && ComponentEditor.CurrentLicense.IsProMode ();
				bool showSidebar = !ComponentEditor.CurrentLicense.IsFreeMode ();
				PlayButton.Frame = new CGRect (11f, 5f, 60f, 32f);
				PlayButton.Layout ();
				nfloat targetLeft;
				if (showModeIcon) {
					ModeIcon.Hidden = false;
					ModeIcon.Frame = new CGRect (PlayButton.Frame.Right + 2, 11f, 20f, 20);
					targetLeft = ModeIcon.Frame.Right + 2;
				} else {
					ModeIcon.Hidden = true;
					// Without the icon, the gap after the play button is 9 points, so the target
					// starts at x 80.
					targetLeft = PlayButton.Frame.Right + 9;
				}
				nfloat maxViewX;
				// Reserves room for the two 120-point panels and their 11-point gaps. With
				// targetLeft 80, this gives 353.
				maxViewX = targetLeft + 11f + 120f + 11f + 120f + 11f;
				float trailingWidth;
				trailingWidth = ComponentEditor.CurrentLicense.IsProMode () ? 146f : 0;
				nfloat usedWidth;
				usedWidth = maxViewX + trailingWidth + DirectoryList.itemWidth + 11f;
				float newViewWidth = showSidebar ? 31f : 0;
				nfloat maxViewY;
				maxViewY = usedWidth + newViewWidth;
				// Continuing the example: in pro mode with the sidebar, the reserved width is 353
				// + 146 + 100 + 11 + 31 = 641. A 1000-point-wide view then gives a target width of
				// 359, and a 700-point view is raised to the 220 minimum.
				double lineViewWidth = Math.Min (630, Math.Max (220, (double)(Bounds.Width - maxViewY)));
				TargetView.Frame = new CGRect ((double)targetLeft, 7, lineViewWidth, 25);
				TargetStatus.Frame = new CGRect (TargetView.Frame.Left, 32, TargetView.Frame.Width, 25);
				IntervalView.Frame = new CGRect (TargetView.Frame.Right + 11f, 7, 120f, 60);
				FocusView.Frame = new CGRect (IntervalView.Frame.Right + 11f, 7, 120f, 60);
				bool showConfigs;
				// The configuration picker and its label appear only in pro mode when more than
				// one configuration is stored.
				showConfigs = ComponentEditor.CurrentLicense.IsProMode () && ComponentEditor.SettingStorage.ConfigurationCount > 1;
				ConfigComboBox.Frame = new CGRect (FocusView.Frame.Right + 11f, 7, 135f, 25);
				ConfigComboBox.Hidden = !showConfigs;
				ConfigTextLabel.Frame = new CGRect (FocusView.Frame.Right + 11f, 36, 135f, 25);
				ConfigTextLabel.Hidden = ConfigComboBox.Hidden;
				nfloat configRight;
				configRight = (showConfigs ? ConfigComboBox.Frame.Right : FocusView.Frame.Right) + 11f;
				nfloat rightViewX;
				rightViewX = Frame.Right;
				if (showSidebar) {
					// The button is never placed left of the frame's right edge, or left of the
					// configuration area plus 14.5 points.
					SidebarButton.Frame = new CGRect (Math.Max ((double)Frame.Right, (double)(configRight + 20f - 5.5f)), 0, 47, 20);
					SidebarButton.FrameRotation = 90;
					rightViewX = SidebarButton.Frame.Left - 20f;
				}
				// The legend is right-aligned but never starts left of configRight. Its width is
				// cut down when the space before the sidebar is narrower than itemWidth.
				double legendX = Math.Max ((double)(Frame.Right - DirectoryList.itemWidth - 11f - (showSidebar ? 20f : 0f)), (double)configRight);
				LegendView.Frame = new CGRect (legendX, 2, Math.Min ((double)DirectoryList.itemWidth, (double)rightViewX - legendX), 47);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
