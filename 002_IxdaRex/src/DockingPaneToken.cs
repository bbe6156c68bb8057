/*
 * Casts an object to PathSet; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class DockingPaneToken
    {
        static internal PathSet ReplaceRegistry (object o)
        {
            return (PathSet)o;
        }
    }
}
