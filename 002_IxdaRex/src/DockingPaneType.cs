/*
 * Casts an object to ActivityDictionary; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class DockingPaneType
    {
        static internal ActivityDictionary ReplaceRegistry (object o)
        {
            return (ActivityDictionary)o;
        }
    }
}
