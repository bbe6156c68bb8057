/*
 * Returns the object as SelectionDictionary, or null for any other type.
 */
namespace IxdaRex
{
    sealed class DiskContext
    {
        static internal SelectionDictionary ReplaceRegistry (object o)
        {
            return o as SelectionDictionary;
        }
    }
}
