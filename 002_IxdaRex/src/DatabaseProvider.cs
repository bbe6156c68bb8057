/*
 * Represents one table row that pairs a read-only text view with a delete button. The button
 * starts hidden and shows only while Hover is true. Hover also switches the text colour and
 * requests a redraw, and DrawBackground then fills the row with the alternate selection colour
 * instead of the default background. Input reads and writes the text view's value directly.
 * Selection access and background drawing are wrapped so that exceptions go to
 * ProcessSite.Instance.IncreaseConfig.
 */
using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class DatabaseProvider : NSTableRowView
    {
        private bool hover;

        public DatabaseProvider(string target = "empty")
        {
            TargetTextView = new StreamDesigner();
            DeleteButton = new WindowStack();
            DeleteButton.Hidden = true;
            // The layer must be requested before Layer is used on the next line to give the button
            // a half-transparent selection-coloured background.
            DeleteButton.WantsLayer = true;
            DeleteButton.Layer.BackgroundColor = NSColor.SelectedControl.ColorWithAlphaComponent(0.5f).CGColor;
        }

        public string Input
        {
            get => TargetTextView.Value;
            set => TargetTextView.Value = value;
        }

        public StreamDesigner TargetTextView { get; private set; }

        public WindowStack DeleteButton { get; private set; }

        public override bool Selected
        {
			get
			{
				try
				{
					return base.Selected;
				}
				catch (Exception e)
				{
					ProcessSite.Instance.IncreaseConfig(e);
            }
                // Reached only after an exception, when the selected state is reported as false.
                return false;
			}
            set
            {
				try
				{
					base.Selected = value;
				}
				catch (Exception e)
				{
					ProcessSite.Instance.IncreaseConfig(e);
            }
            }
        }

        public bool Hover
        {
            get => hover;
            set
            {
                // Assigning the same value again does nothing, so the whole table can set every
                // row on each mouse move without repainting rows whose state did not change.
                if (hover != value)
                {
                    hover = value;
                    TargetTextView.TextColor = value ? NSColor.AlternateSelectedControlText : NSColor.ControlText;
                    DeleteButton.Hidden = !value;
                    NeedsDisplay = true;
                }
            }
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
			try
			{
				// A hovered row fills its whole bounds, not only the dirty rectangle, with a solid
				// colour.
				if (Hover)
				{
					var context = NSGraphicsContext.CurrentContext.GraphicsPort;
					context.SetFillColor(NSColor.AlternateSelectedControl.CGColor);
					context.FillRect(this.Bounds);
				}
				else
					base.DrawBackground(dirtyRect);
            }
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
        }
    }
}
