/*
 * Shared string-keyed Dictionary of objects, null until some code creates it.
 */
using System.Collections.Generic;

namespace IxdaRex {
	internal sealed class SelectionStream {
		internal static Dictionary<string, object> addressHandle;
    }
}
