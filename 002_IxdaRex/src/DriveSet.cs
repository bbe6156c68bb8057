/*
 * Casts an object to DatabaseList<DomainSite>; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class DriveSet
    {
        static internal DatabaseList<DomainSite> ReplaceRegistry (object o)
        {
            return (DatabaseList<DomainSite>)o;
        }
    }
}
