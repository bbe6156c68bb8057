/*
 * Returns the object as ProgressInfo, or null for any other type.
 */
using Seldevel.Model;

namespace IxdaRex
{
    sealed class DockingPaneTree
    {
        static internal ProgressInfo ReplaceRegistry (object o)
        {
            return o as ProgressInfo;
        }
    }
}
