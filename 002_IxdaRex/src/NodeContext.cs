/*
 * Casts an object to DatabaseList<ProcessService>; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class NodeContext
    {
        static internal DatabaseList<ProcessService> ReplaceRegistry (object o)
        {
            return (DatabaseList<ProcessService>) o;
        }
    }
}
