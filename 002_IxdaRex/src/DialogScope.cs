/*
 * Casts an object to EditorHelper; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class DialogScope
    {
        static internal EditorHelper ReplaceRegistry (object o)
        {
            return (EditorHelper)o;
        }
    }
}
