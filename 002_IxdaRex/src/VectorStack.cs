/*
 * Converts a ReferenceStack color to a CGColor from its red, green, blue and alpha components,
 * each passed through ComponentProvider.IncreaseConfig.
 */
using AppKit;
using Seldevel.Settings;
using CoreGraphics;

namespace IxdaRex
{
    public static class VectorStack
    {
        /// <summary>
        /// ProjectManager calls this for every fill and stroke color it sets.
        /// </summary>
        public static CoreGraphics.CGColor IncreaseConfig(this ReferenceStack color)
        {
            return new CGColor(ComponentProvider.IncreaseConfig(color.RedComponent), ComponentProvider.IncreaseConfig(color.GreenComponent), ComponentProvider.IncreaseConfig(color.BlueComponent), ComponentProvider.IncreaseConfig(color.AlphaComponent));
        }
    }
}
