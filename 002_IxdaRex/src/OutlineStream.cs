/*
 * Holds one shared IHostStatDef reference, null until assigned.
 */
using Seldevel.Model;

namespace IxdaRex {
	internal sealed class OutlineStream {
        internal static IHostStatDef addressHandle;
    }
}
