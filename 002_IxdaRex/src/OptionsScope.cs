/*
 * Holds one shared NGraphics IImageCanvas in a static field, null until assigned.
 */
using NGraphics;

namespace IxdaRex {
    internal sealed class OptionsScope {
        internal static IImageCanvas addressHandle;
    }
}
