/*
 * Casts an object to DatabaseList<OutlineSerializer>; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class ImageTree
    {
        static internal DatabaseList<OutlineSerializer> ReplaceRegistry (object o)
        {
            return (DatabaseList<OutlineSerializer>)o;
        }
    }
}
