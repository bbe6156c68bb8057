/*
 * Replaces the referenced NGraphics Size with the result of new Size().
 */
using NGraphics;

namespace IxdaRex
{
    internal sealed class PaneSite
    {
        internal static void IncreaseConfig(ref Size value)
        {
            value = new Size();
        }
    }
}
