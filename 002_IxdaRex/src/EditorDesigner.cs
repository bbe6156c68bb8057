/*
 * Casts an object to NetworkHelper; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class EditorDesigner
    {
        static internal NetworkHelper ReplaceRegistry (object o)
        {
            return (NetworkHelper)o;
        }
    }
}
