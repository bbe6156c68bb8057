/*
 * Builds a layer-backed, auto-resizing AspectLayout as the controller's view, holding a
 * MethodCollection table inside an NSScrollView whose vertical scroller hides when not needed. The
 * constructor only stores the collection, display settings, both file types and the plugin stack,
 * which LoadView hands to the table.
 */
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
		/// <summary>
		/// Assigning replaces the controller's View; reads go through
		/// ConditionLayout.IncreaseConfig of that view.
		/// </summary>
		public AspectLayout IncreaseConfig
		{
			get { return ConditionLayout.IncreaseConfig(base.View); }
			set { base.View = value; }
		}
		public override void LoadView()
		{
			try
			{
				// The view is assigned first because every later line reaches the layout through
				// this property.
				this.IncreaseConfig = new AspectLayout();
				this.IncreaseConfig.WantsLayer = true;
				this.IncreaseConfig.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
				this.IncreaseConfig.AutoresizesSubviews = true;
				this.IncreaseConfig.TableView = new MethodCollection(this.memoryCollection, this.displaySettings, this.primaryFileType, this.secondaryFileType, this.pluginStack);
				this.IncreaseConfig.TableView.BackgroundColor = NSColor.WindowBackground;
				this.IncreaseConfig.ScrollView = new NSScrollView();
				this.IncreaseConfig.ScrollView.AutohidesScrollers = true;
				this.IncreaseConfig.ScrollView.HasVerticalScroller = true;
				// The table is the scroll view's document, so scrolling moves the table inside the
				// layout.
				this.IncreaseConfig.ScrollView.DocumentView = this.IncreaseConfig.TableView;
				this.IncreaseConfig.ScrollView.BackgroundColor = NSColor.WindowBackground;
				this.IncreaseConfig.AddSubview(this.IncreaseConfig.ScrollView);
			}
			catch (Exception ex)
			{
				// Failures while building the view go to ProcessSite.Instance.IncreaseConfig
				// rather than out to AppKit.
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
		public override void ViewDidLayout()
		{
			try
			{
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
