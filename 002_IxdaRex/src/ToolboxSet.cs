/*
 * Holds one shared IFormatProvider, null until some code assigns it.
 */
using System;

namespace IxdaRex {
    internal sealed class ToolboxSet {
        internal static IFormatProvider addressHandle;
    }
}
