/*
 * Casts an object to AssemblyProvider; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class EditorLayout
    {
        static internal AssemblyProvider ReplaceRegistry (object o)
        {
            return (AssemblyProvider)o;
        }
    }
}
