/*
 * Returns the object as DirectoryProvider, or null for any other type.
 */
namespace IxdaRex
{
    sealed class AssemblyLoader
    {
        static internal DirectoryProvider ReplaceRegistry (object o)
        {
            return o as DirectoryProvider;
        }
    }
}
