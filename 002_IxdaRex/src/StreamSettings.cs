using System;
using AppKit;
using CoreGraphics;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public sealed class StreamSettings : NSView
    {
        public StreamSettings () : base()
        {
        }

        public event Action LayoutUpdated;

        /// <summary>
        /// Flipped coordinates put the origin at the top left, so y grows downward.
        /// </summary>
        public override bool IsFlipped {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public nfloat Height { get; private set; }

        /// <summary>
        /// Layout this instance.
        /// </summary>
        public override void Layout ()
        {
            Height = Bounds.Height;
            // Throws when nothing has subscribed to LayoutUpdated, because the event is called
            // without a null check.
            LayoutUpdated ();
        }

        /// <summary>
        /// Hides the KVP keyboard shortcut.
        /// </summary>
        public void HideKeyboardShortcuts()
        {
            // Every subview must be a QueueFactory, otherwise the cast throws.
            foreach (var v in Subviews) {
                ((QueueFactory)v).ReplaceRegistry ();
            }
        }

        /// <summary>
        /// Shows the KVP keyboard shortcut.
        /// </summary>
        public void ShowKeyboardShortcuts()
        {
            foreach (var v in Subviews) {
                var node = (QueueFactory)v;

                var deq = node.BackgroundView;
                Node.ReplaceRegistry (deq);
            }
        }
    }
}
