/*
 * Returns whether two ControlElementSize values differ, using that type's inequality operator as
 * defined.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class OptionsDictionary
    {
        internal static bool IncreaseConfig(ControlElementSize left, ControlElementSize right)
        {
            return left != right;
        }
    }
}
