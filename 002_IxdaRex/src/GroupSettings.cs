/*
 * Casts an object to VectorConverter; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class GroupSettings
    {
        static internal VectorConverter ReplaceRegistry (object o)
        {
            return (VectorConverter)o;
        }
    }
}
