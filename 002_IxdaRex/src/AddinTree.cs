/*
 * Casts an object to Newtonsoft JObject; other tokens or types throw InvalidCastException.
 */
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
    sealed class AddinTree
    {
        static internal JObject ReplaceRegistry (object o)
        {
            return (JObject)o;
        }
    }
}
