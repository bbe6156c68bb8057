/*
 * Returns the object as IPEndPoint, or null for other types.
 */
using System.Net;

namespace IxdaRex
{
    sealed class LineAttribute
    {
        static internal IPEndPoint ReplaceRegistry (object o)
        {
            return o as IPEndPoint;
        }          
    }
}
