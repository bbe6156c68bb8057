/*
 * Casts an object to GroupProvider; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class EmulatorSerializer
    {
        static internal GroupProvider ReplaceRegistry (object o)
        {
            return (GroupProvider) o;
        }
    }
}
