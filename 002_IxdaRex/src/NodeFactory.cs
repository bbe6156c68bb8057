/*
 * Casts an object to DockingPaneFactory; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class NodeFactory
    {
        static internal DockingPaneFactory ReplaceRegistry (object o)
        {
            return (DockingPaneFactory)o;
        }
    }
}
