/*
 * Reports whether two ControlElementSize values are equal, using that type's == operator.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class MemoryInfo
    {
        static internal bool ReplaceRegistry (ControlElementSize left, ControlElementSize right)
        {
            return left == right;
        }
    }
}
