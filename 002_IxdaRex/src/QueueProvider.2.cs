/*
 * Describes one axis label column: its text, its left edge X, its Width, and MarkOffset, the
 * distance from X to the tick mark. OutlineSettings sets X to the tick position minus MarkOffset.
 * HasDate records whether the label includes the date and is checked when a column is reused from
 * the cache. IsShowing is recomputed on every layout pass.
 */
using System.Diagnostics;

namespace IxdaRex
{
    public sealed class QueueProvider
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string label;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double x;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double markOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double width;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool hasDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool isShowing;

        public string Label
        {
            get => label;
            set => label = value;
        }

        public double X
        {
            get => x;
            set => x = value;
        }

        public double MarkOffset
        {
            get => markOffset;
            set => markOffset = value;
        }

        public double Width
        {
            get => width;
            set => width = value;
        }

        public bool HasDate
        {
            get => hasDate;
            set => hasDate = value;
        }

        public bool IsShowing
        {
            get => isShowing;
            set => isShowing = value;
        }
    }
}
