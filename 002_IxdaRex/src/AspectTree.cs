/*
 * Stores one static MetaUI.MetaSetting reference that every caller in the process shares.
 */
namespace IxdaRex
{
    internal sealed class AspectTree
    {
        internal static MetaUI.MetaSetting managerMap;
    }
}
