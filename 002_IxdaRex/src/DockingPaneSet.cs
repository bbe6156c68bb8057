/*
 * Casts an object to AddinEventArgs; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class DockingPaneSet
    {
        static internal AddinEventArgs ReplaceRegistry (object o)
        {
            return (AddinEventArgs)o;
        }
    }
}
