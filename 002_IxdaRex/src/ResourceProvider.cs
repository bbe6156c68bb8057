/*
 * Draws one menu row: a title, optionally followed by an italic suffix string, plus two small
 * buttons that appear only while the row's menu item is highlighted. The constructor builds and
 * measures the title and adds both buttons hidden. IncreaseConfig pins the buttons to the right
 * edge once the width is known. DrawRect shows or hides them and switches the title color on each
 * redraw. The left button raises CopyResource and the right one raises RebuildControl.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class ResourceProvider : ProjectSet
    {
        protected static float reservedMetric;
        EmulatorResolver leftButton;
        WindowStack rightButton;
        private NSMutableAttributedString title;
        private CGSize titleSize;
        public ResourceProvider(NSMenu parentMenu, NSMenuItem item, string text, bool showSuffix) : base(parentMenu, item)
        {
            this.showSuffix = showSuffix;

            var titleBuilder = new FileResolver(text);
            title = titleBuilder.Font(Font)
                .LineBreakMode(NSLineBreakMode.Clipping)
                .Build();

            if (this.showSuffix)
            {
                var suffixBuilder = new FileResolver(BuilderResolver.IncreaseConfig(17253));
                title.Append(suffixBuilder.Font(Font)
                                     .LineBreakMode(NSLineBreakMode.Clipping)
                                     .Italic()
                                     .Build());
            }

            // The measured size feeds MinWidth, so the suffix, when shown, is counted in it.
            titleSize = PcitureContext.GetSize(title);

            // Both buttons start at the origin; their real positions come from
            // IncreaseConfig(width).
            leftButton = new EmulatorResolver
            {
                Hidden = true,
                Frame = new CGRect(0f, 0f, 30f, 20f)
            };
            leftButton.Activated += OnLeftButtonActivated;
            AddSubview(leftButton);

            rightButton = new WindowStack
            {
                Hidden = true,
                Frame = new CGRect(0f, 0f, 30f, 20f)
            };
            rightButton.Activated += OnRightButtonActivated;
            AddSubview(rightButton);
        }

        private Action rebuildControlHandlers;
        public event Action RebuildControl
        {
            add => rebuildControlHandlers = (Action)TreeNodeQueue.IncreaseConfig(Delegate.Combine(rebuildControlHandlers, value));
            remove => rebuildControlHandlers = (Action)TreeNodeQueue.IncreaseConfig(Delegate.Remove(rebuildControlHandlers, value));
        }

        private Action copyResourceHandlers;
        public event Action CopyResource
        {
            add => copyResourceHandlers = (Action)TreeNodeQueue.IncreaseConfig(Delegate.Combine(copyResourceHandlers, value));
            remove => copyResourceHandlers = (Action)TreeNodeQueue.IncreaseConfig(Delegate.Remove(copyResourceHandlers, value));
        }

        /// <summary>
        /// Built from the 23f inset that DrawRect also uses for the title, the measured title
        /// width, and 120f.
        /// </summary>
        public override float MinWidth => FormHelper.IncreaseConfig(LineFactory.IncreaseConfig(LineFactory.IncreaseConfig(ComponentProvider.IncreaseConfig(23f), titleSize.Width), ComponentProvider.IncreaseConfig(120f)));
        bool showSuffix;

        /// <summary>
        /// The right button takes the last 30 points and the left button the 30 before it. For a
        /// width of 200 they start at x = 170 and x = 140.
        /// </summary>
        public override void IncreaseConfig(float width)
        {
            base.IncreaseConfig(width);
            rightButton.Frame = new CGRect(width - 30f, 0f, 30f, 20f);
            leftButton.Frame = new CGRect(width - 60f, 0f, 30f, 20f);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                base.DrawRect(dirtyRect);

                var context = NSGraphicsContext.CurrentContext.GraphicsPort;
                // Button visibility is switched here, during drawing, so the buttons follow the
                // highlight only as the row redraws.
                if (menuItem.Highlighted)
                {
                    PcitureContext.SetForegroundColor(title, TextColorHighlighted);
                    rightButton.Hidden = false;
                    leftButton.Hidden = false;

                    context.SetStrokeColor(NSColor.LightGray.CGColor);
                    // The vertical separator's x is derived from Bounds.Width, 30 (the right
                    // button's width) and 1.
                    var separatorX = DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(Bounds.Width, ComponentProvider.IncreaseConfig(30f)), WindowLayout.IncreaseConfig(1));
                    context.MoveTo(separatorX, WindowLayout.IncreaseConfig(2));
                    context.AddLineToPoint(separatorX, ComponentProvider.IncreaseConfig(18f));
                    context.StrokePath();
                }
                else
                {
                    PcitureContext.SetForegroundColor(title, TextColor);
                    rightButton.Hidden = true;
                    leftButton.Hidden = true;
                }

                // The title starts at the 23f inset and spans the full width. Because of the
                // Clipping line break mode, overflowing text is cut off rather than wrapped.
                title.DrawInRect(new CGRect(ComponentProvider.IncreaseConfig(23f), WindowLayout.IncreaseConfig(0), Bounds.Width, ComponentProvider.IncreaseConfig(20f)));
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        /// <summary>
        /// Any exception from CopyResource subscribers is handed to ProcessSite rather than
        /// escaping the button action. OnRightButtonActivated does the same for RebuildControl.
        /// </summary>
        void OnLeftButtonActivated(object sender, EventArgs args)
        {
            try
            {
                copyResourceHandlers?.Invoke();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        void OnRightButtonActivated(object sender, EventArgs args)
        {
            try
            {
                rebuildControlHandlers?.Invoke();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }
}
