/*
 * A view controller for the DirectoryList latency legend. It creates three colored StoreOptions
 * items for good, fair and poor latency. Their labels are built from the warn and critical levels
 * in DisplaySettings.
 */
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using AppKit;
using Settings = Seldevel.Settings;

namespace IxdaRex
{
    public sealed class PcitureScope : NSViewController
	{
		readonly Settings.DisplaySettings DisplaySettings;

		public DirectoryList LegendView {
			get {
				return (DirectoryList)this.View;
			}
			set {
				this.View = value;
			}
		}

		public PcitureScope (Settings.DisplaySettings displaySettings)
		{
			this.DisplaySettings = displaySettings;	
		}

		/// <summary>
		/// The items must be assigned before UpdateLatencyLevels runs, because it writes to each of
		/// them.
		/// </summary>
		public override void LoadView ()
		{
			try {
				this.LegendView = new DirectoryList ();

				this.LegendView.latencyGoodView = new StoreOptions(VectorStack.IncreaseConfig(Bookmark.GraphEndLabelLightColor));
				this.LegendView.AddSubview (this.LegendView.latencyGoodView);

				this.LegendView.latencyFairView = new StoreOptions(VectorStack.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor));
				this.LegendView.AddSubview (this.LegendView.latencyFairView);
                
				this.LegendView.latencyPoorView = new StoreOptions(VectorStack.IncreaseConfig(Bookmark.StatusBarBackgroundColorPreview));
				this.LegendView.AddSubview (this.LegendView.latencyPoorView);

				UpdateLatencyLevels ();
			} catch(Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// This can be called again after the levels change, but only once LoadView has created the
		/// items. The ranges follow from the two levels: with warn 100 and critical 200, the good
		/// text contains 100, the fair text runs from 101 to 200, and the poor text starts at 201.
		/// </summary>
		public void UpdateLatencyLevels()
		{
			int defaultLevel1 = DisplaySettings.LatencyLevelWarn;
			int defaultLevel2 = DisplaySettings.LatencyLevelCritical;

			this.LegendView.latencyGoodView.Text = BuilderResolver.IncreaseConfig(3793) + defaultLevel1 + BuilderResolver.IncreaseConfig(3798);
			this.LegendView.latencyFairView.Text = (defaultLevel1 + 1).ToString () + BuilderResolver.IncreaseConfig(3805) + defaultLevel2 + BuilderResolver.IncreaseConfig(3798);
			this.LegendView.latencyPoorView.Text = (defaultLevel2 + 1).ToString () + BuilderResolver.IncreaseConfig(3808);
		}
	}
}
