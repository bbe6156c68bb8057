/*
 * Casts an object to ToolbarFactory; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class GroupEditor
    {
        static internal ToolbarFactory ReplaceRegistry (object o)
        {
            return (ToolbarFactory)o;
        }
    }
}
