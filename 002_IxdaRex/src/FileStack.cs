/*
 * Returns the object as AggregateException, or null for other types.
 */
namespace IxdaRex
{
    sealed class FileStack
    {
        static internal System.AggregateException ReplaceRegistry (object o)
        {
            return o as System.AggregateException;
        }
    }
}
