/*
 * Holds one shared ComponentCollection in a static field, null until assigned.
 */
namespace IxdaRex {
    internal sealed class PaneOptions {
        internal static ComponentCollection addressHandle;
    }
}
