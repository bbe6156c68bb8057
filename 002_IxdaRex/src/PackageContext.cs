/*
 * Returns the object as ResourceScope, or null for other types.
 */
namespace IxdaRex
{
    sealed class PackageContext
    {
        static internal ResourceScope ReplaceRegistry (object o)
        {
            return o as ResourceScope;
        }
    }
}
