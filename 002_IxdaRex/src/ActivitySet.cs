/*
 * Reports whether two ControlElementSize values differ, using that type's != operator.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class ActivitySet
    {
        static internal bool ReplaceRegistry (ControlElementSize left, ControlElementSize right)
        {
            return left != right;
        }
    }
}
