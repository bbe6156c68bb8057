/*
 * Holds one shared TraitTree reference, null until some code assigns it.
 */
using MetaUI;

namespace IxdaRex {
    internal sealed class ServerLoader {
        internal static TraitTree addressHandle;
    }
}
