/*
 * Clears the referenced nullable CGPoint so that it holds no point.
 */
using CoreGraphics;

namespace IxdaRex
{
    internal static class BitmapSettings
    {
        internal static void IncreaseConfig(ref CGPoint? value)
        {
            value = default(CGPoint?);
        }
    }
}
