using AppKit;
using Seldevel.Settings;
using CoreGraphics;

namespace IxdaRex
{
    public static class VectorStack
    {
        /// <summary>
        /// Builds a CGColor from the four components of the color.
        /// </summary>
        public static CoreGraphics.CGColor IncreaseConfig(this NodeConverter color)
        {
            return new CGColor(ComponentProvider.IncreaseConfig(color.get_IncreaseConfig()), ComponentProvider.IncreaseConfig(color.get_RebuildControl()), ComponentProvider.IncreaseConfig(color.get_CopyResource()), ComponentProvider.IncreaseConfig(color.get_EnableFunction()));
        }
    }
}
