/*
 * Holds one shared ResourceScope reference, null until some code assigns it.
 */
using ScreenResources;

namespace IxdaRex
{
    internal sealed class SymbolHelper
    {
        internal static ResourceScope addressHandle;
    }
}
