/*
 * Shared int-to-int Dictionary; it stays null until some code creates it.
 */
using System.Collections.Generic;

namespace IxdaRex {
    internal sealed class PaneLoader {
        internal static Dictionary<int, int> addressHandle;
    }
}
