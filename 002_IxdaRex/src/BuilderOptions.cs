/*
 * Casts an object to DatabaseList<BuilderEditor>; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class BuilderOptions
    {
        static internal DatabaseList<BuilderEditor> ReplaceRegistry (object o)
        {
            return (DatabaseList<BuilderEditor>)o;
        }
    }
}
