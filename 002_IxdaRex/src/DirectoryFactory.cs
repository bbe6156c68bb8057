/*
 * Returns the object as MemoryStream, or null for any other type.
 */
using System.IO;

namespace IxdaRex
{
    sealed class DirectoryFactory
    {
        static internal MemoryStream ReplaceRegistry (object o)
        {
            return o as MemoryStream;
        }
    }
}
