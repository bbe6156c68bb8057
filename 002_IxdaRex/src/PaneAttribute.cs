/*
 * Holds one shared NGraphics Brush in a static field, null until assigned.
 */
using NGraphics;

namespace IxdaRex {
    internal sealed class PaneAttribute {
        internal static Brush addressHandle;
    }
}
