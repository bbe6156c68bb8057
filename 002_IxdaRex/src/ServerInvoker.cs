/*
 * Builds a small view that shows a dimmed, right-aligned caption next to a selectable text label
 * for a target IP, with the label truncated at its tail when it runs out of room. The controller
 * creates a LineSet in LoadView and attaches both labels to it, and LineSet places them in Layout,
 * so Layout relies on LoadView having set both labels first. Exceptions from building and laying
 * out are passed to ProcessSite.Instance.IncreaseConfig and are not rethrown.
 */
using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class ServerInvoker : NSViewController
    {
        public ServerInvoker ()
        {
        }

        /// <summary>
        /// Typed access to the root view: the getter converts base.View through
        /// ContextService.IncreaseConfig, and the setter stores into base.View.
        /// </summary>
        public new LineSet View {
            get {
                return ContextService.IncreaseConfig (base.View);
            }
            set {
                base.View = value;
            }
        }

        public override void LoadView ()
        {
            try {
                // The view must be assigned first, because every later this.View read goes through
                // the getter and base.View.
                this.View = new LineSet ();
                this.View.Label = new EmulatorDesigner (LocalizationResources.Strings.TargetIPLabel);
                this.View.Label.TextColor = NSColor.DisabledControlText;
                this.View.Label.Alignment = NSTextAlignment.Right;
                this.View.AddSubview (this.View.Label);
                this.View.IPLabel = new EmulatorDesigner (LocalizationResources.Strings.TargetIPPlaceholder);
                this.View.IPLabel.Selectable = true;
                // Tail truncation keeps a long address on one line inside the fixed label height.
                NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle ();
                paragraph.LineBreakMode = NSLineBreakMode.TruncatingTail;
                this.View.IPLabel.DefaultParagraphStyle = paragraph;
                this.View.AddSubview (this.View.IPLabel);
            } catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }
    }

    public sealed class LineSet : NSView
    {
        public LineSet ()
        {
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private EmulatorDesigner label;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private EmulatorDesigner ipLabel;

        public EmulatorDesigner Label {
            get {
                return label;
            }
            set {
                label = value;
            }
        }

        public EmulatorDesigner IPLabel {
            get {
                return ipLabel;
            }
            set {
                ipLabel = value;
            }
        }

        public override void Layout ()
        {
            try {
                // The caption gets a fixed 58 by 20 rectangle at the origin. LineSet does not
                // override IsFlipped, so this origin is the bottom-left corner.
                Label.Frame = new CGRect (0f, 0f, 58f, 20f);
                // The IP label starts at the caption's right edge (58) and shares its top and
                // height (20). Its width comes from DialogEditor.IncreaseConfig applied to the
                // bounds width and that edge.
                IPLabel.Frame = new CGRect (Label.Frame.Right, Label.Frame.Top, DialogEditor.IncreaseConfig (Bounds.Width, Label.Frame.Right), Label.Frame.Height);
            } catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }
    }
}
