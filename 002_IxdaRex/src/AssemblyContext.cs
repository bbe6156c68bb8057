/*
 * Casts an object to BitmapList; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class AssemblyContext
    {
        static internal BitmapList ReplaceRegistry (object o)
        {
            return (BitmapList)o;
        }
    }
}
