using System;
using AppKit;
using Seldevel.Settings;
namespace IxdaRex
{
	public sealed class CommandList : NSViewController
	{
		private TextFileType primaryFileType;
		private TextFileType secondaryFileType;
		private PluginStack pluginStack;
		private bool hasLaidOut;
		private MemoryCollection memoryCollection;
		private readonly DisplaySettings displaySettings;
		public CommandList(MemoryCollection memoryCollection, DisplaySettings displaySettings, TextFileType primaryFileType, TextFileType secondaryFileType, PluginStack pluginStack)
		{
			this.displaySettings = displaySettings;
			this.memoryCollection = memoryCollection;
			this.primaryFileType = primaryFileType;
			this.secondaryFileType = secondaryFileType;
			this.pluginStack = pluginStack;
		}
		public new AspectLayout get_IncreaseConfig()
		{
			return ConditionLayout.IncreaseConfig(base.View);
		}
		public new void set_IncreaseConfig(AspectLayout value)
		{
			base.View = value;
		}
		/// <summary>
		/// Builds the view hierarchy in code: the table is the scroll view's document view, and
		/// only the vertical scroller is shown, hidden while idle.
		/// </summary>
		public override void LoadView()
		{
			try
			{
				this.set_IncreaseConfig(new AspectLayout());
				this.get_IncreaseConfig().WantsLayer = true;
				this.get_IncreaseConfig().AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
				this.get_IncreaseConfig().AutoresizesSubviews = true;
				this.get_IncreaseConfig().TableView = new MethodCollection(this.memoryCollection, this.displaySettings, this.primaryFileType, this.secondaryFileType, this.pluginStack);
				this.get_IncreaseConfig().TableView.BackgroundColor = NSColor.WindowBackground;
				this.get_IncreaseConfig().ScrollView = new NSScrollView();
				this.get_IncreaseConfig().ScrollView.AutohidesScrollers = true;
				this.get_IncreaseConfig().ScrollView.HasVerticalScroller = true;
				this.get_IncreaseConfig().ScrollView.DocumentView = this.get_IncreaseConfig().TableView;
				this.get_IncreaseConfig().ScrollView.BackgroundColor = NSColor.WindowBackground;
				this.get_IncreaseConfig().AddSubview(this.get_IncreaseConfig().ScrollView);
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
		public override void ViewDidLayout()
		{
			try
			{
				// hasLaidOut only records that a layout pass has happened; base.ViewDidLayout runs
				// on every pass.
				if (!this.hasLaidOut)
				{
					this.hasLaidOut = true;
				}
				base.ViewDidLayout();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
