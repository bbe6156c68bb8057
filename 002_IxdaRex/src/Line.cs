/*
 * Casts an object to DriveLayout; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class Line
    {
        static internal DriveLayout ReplaceRegistry (object o)
        {
            return (DriveLayout) o;
        }          
    }
}
