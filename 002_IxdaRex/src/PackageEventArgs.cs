/*
 * Casts an object to BookmarkResolver; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class PackageEventArgs
    {
        static internal BookmarkResolver ReplaceRegistry (object o)
        {
            return (BookmarkResolver)o;
        }      
    }
}
