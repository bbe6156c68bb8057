/*
 * Holds one shared VectorLayout reference, null until some code assigns it.
 */
namespace IxdaRex {
	internal sealed class ProcessSet {
        internal static VectorLayout addressHandle;
    }
}
