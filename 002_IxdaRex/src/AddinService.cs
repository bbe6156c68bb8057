/*
 * Allocates a CGPoint array of the given length with every point at zero.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    internal static class AddinService
    {
        internal static CGPoint[] IncreaseConfig(int length)
        {
            return new CGPoint[length];
        }
    }
}
