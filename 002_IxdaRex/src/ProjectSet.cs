/*
 * Abstract base for views hosted in menu items, fixed at 20 points high. It keeps the parent menu
 * and the item so DrawRect can check the item's Highlighted state. DrawRect then fills the dirty
 * area with the selected-menu-item color or with clear. Subclasses report MinWidth and are sized
 * through IncreaseConfig, which changes only the width.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public abstract class ProjectSet : NSView
    {
        protected static float layoutMetricA;
        protected static float layoutMetricB;
        protected NSMenu menu;
        protected NSMenuItem menuItem;
        NSFont font;
        /// <summary>
        /// The width the subclass needs to show its content; ResourceProvider derives it from its
        /// measured title.
        /// </summary>
        public abstract float MinWidth { get; }

        public ProjectSet(NSMenu parentMenu, NSMenuItem item)
        {
            menu = parentMenu;
            menuItem = item;
            Font = NSFont.MenuBarFontOfSize(WindowLayout.IncreaseConfig(0));
            SetFrameSize(new CGSize(0f, 20f));
        }

        NSColor textColor = NSColor.ControlText;
        protected NSColor TextColor
        {
            get => textColor;
            set => textColor = value;
        }

        NSColor textColorHighlighted = NSColor.SelectedMenuItemText;
        protected NSColor TextColorHighlighted
        {
            get => textColorHighlighted;
            set => textColorHighlighted = value;
        }

        NSColor background = NSColor.Clear;
        protected NSColor Background
        {
            get => background;
            set => background = value;
        }

        NSColor backgroundHighlighted = NSColor.SelectedMenuItem;
        protected NSColor BackgroundHighlighted
        {
            get => backgroundHighlighted;
            set => backgroundHighlighted = value;
        }

        protected NSFont Font
        {
            get => font;
            set => font = value;
        }

        /// <summary>
        /// Keeps the height at 20, matching the constructor's frame. ResourceProvider overrides
        /// this to place its buttons after calling it.
        /// </summary>
        public virtual void IncreaseConfig(float width)
        {
            SetFrameSize(new CGSize(width, 20f));
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                var context = NSGraphicsContext.CurrentContext.GraphicsPort;

                // Filling with clear when not highlighted wipes the previous highlight from the
                // dirty area.
                if (menuItem.Highlighted)
                {
                    context.SetFillColor(NSColor.SelectedMenuItem.CGColor);
                    context.FillRect(dirtyRect);
                }
                else
                {
                    context.SetFillColor(NSColor.Clear.CGColor);
                    context.FillRect(dirtyRect);
                }
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }
}
