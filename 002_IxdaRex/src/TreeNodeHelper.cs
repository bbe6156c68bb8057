/*
 * Custom menu-item view that draws two single-line clipped attributed strings: the first at x 23,
 * the second placed from the right edge. A 30×20 WindowStack button sits at the right end. The
 * button is shown only while the menu item is highlighted. Activating it raises RebuildControl
 * with this view. Text sizes are measured once in the constructor and reused by MinWidth and
 * DrawRect.
 */
using CoreGraphics;
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
    public class TreeNodeHelper: ProjectSet
    {
        protected NSMutableAttributedString apn;
        protected NSMutableAttributedString categoryInstance;
        protected WindowStack apo;
        /// <summary>
        /// Measured sizes of apn and categoryInstance. They are taken only in the constructor, and
        /// the colour changes in DrawRect do not re-measure them.
        /// </summary>
        protected CGSize app;
        protected CGSize apq;
        private Action<TreeNodeHelper> buttonActivated;

        public TreeNodeHelper(NSMenu a, NSMenuItem b, string c, string d)
            : base(a, b)
        {
            apn = new FileResolver(c).Font(Font).LineBreakMode(NSLineBreakMode.Clipping).Build();
            app = PcitureContext.GetSize(apn);

            categoryInstance = new FileResolver(d).Font(Font).LineBreakMode(NSLineBreakMode.Clipping).Build();
            apq = PcitureContext.GetSize(categoryInstance);
            // The button starts hidden at the origin. IncreaseConfig(float) moves it to the right
            // edge once a width is known.
            apo = new WindowStack
            {
                Hidden = true,
                Frame = new CGRect(0, 0, 30, 20)
            };
            apo.Activated += OnButtonActivated;
            AddSubview(apo);
        }

        public override float MinWidth
        {
            // Built from the 23-point left inset used in DrawRect, both measured text widths and a
            // 60-point amount, combined through LineFactory and FormHelper.
            get { return FormHelper.IncreaseConfig(LineFactory.IncreaseConfig(LineFactory.IncreaseConfig(LineFactory.IncreaseConfig(ComponentProvider.IncreaseConfig(23), app.Width), apq.Width), ComponentProvider.IncreaseConfig(60))); }
        }

        public event Action<TreeNodeHelper> RebuildControl
        {
            add { buttonActivated = (Action<TreeNodeHelper>) Delegate.Combine(buttonActivated, value); }
            remove { buttonActivated = (Action<TreeNodeHelper>) Delegate.Remove(buttonActivated, value); }
        }

        /// <summary>
        /// Button clicks are forwarded to RebuildControl subscribers. Exceptions are reported to
        /// ProcessSite instead of escaping into AppKit.
        /// </summary>
        private void OnButtonActivated(object a, EventArgs b)
        {
            try
            {
                buttonActivated?.Invoke(this);
            }
            catch (Exception e)
            {
                ProcessSite.Instance.IncreaseConfig(e);
            }
        }

        public override void IncreaseConfig(float a)
        {
            base.IncreaseConfig(a);
            // Keeps the button's right edge at the new width: for a = 200 the button occupies x
            // 170 to 200.
            apo.Frame = new CGRect(a - 30, 0, 30, 20);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                base.DrawRect(dirtyRect);
                var context = NSGraphicsContext.CurrentContext.GraphicsPort;

                // Colours and button visibility are reset on each draw from the item's current
                // highlight state.
                if (menuItem.Highlighted)
                {
                    PcitureContext.SetForegroundColor(apn, TextColorHighlighted);
                    PcitureContext.SetForegroundColor(categoryInstance, TextColorHighlighted);
                    apo.Hidden = false;
                }
                else
                {
                    PcitureContext.SetForegroundColor(apn, TextColor);
                    PcitureContext.SetForegroundColor(categoryInstance, TextColor);
                    apo.Hidden = true;
                }

                AppKit.NSStringDrawing_NSAttributedString.DrawInRect(apn, new CGRect((ComponentProvider.IncreaseConfig(23)), ((WindowLayout.IncreaseConfig(0))), Bounds.Width, ComponentProvider.IncreaseConfig(20)));
                // The second string's x comes from the frame width, its own measured width and 30,
                // which matches the button width.
                AppKit.NSStringDrawing_NSAttributedString.DrawInRect(categoryInstance, new CGRect((DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(Frame.Width, apq.Width), ComponentProvider.IncreaseConfig(30))), ((WindowLayout.IncreaseConfig(0))), apq.Width, ComponentProvider.IncreaseConfig(20)));
            }
            catch (Exception e)
            {
                ProcessSite.Instance.IncreaseConfig(e);
            }
        }

        protected static float apm;
    }
}
