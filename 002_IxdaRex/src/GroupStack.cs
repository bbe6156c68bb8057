/*
 * Casts an object to ConnectionToken; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class GroupStack
    {
        static internal ConnectionToken ReplaceRegistry (object o)
        {
            return (ConnectionToken)o;
        }
    }
}
