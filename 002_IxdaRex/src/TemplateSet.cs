/*
 * Holds one shared ServerDesigner reference, null until some code assigns it.
 */
namespace IxdaRex
{
    internal sealed class TemplateSet
    {
        internal static ServerDesigner addressHandle;
    }
}
