/*
 * Casts an object to XmlFileFactory; a wrong runtime type throws InvalidCastException.
 */
using System.IO.Compression;

namespace IxdaRex
{
    internal sealed class NodeList
    {
        internal static XmlFileFactory IncreaseConfig(object value)
        {
            return (XmlFileFactory)value;
        }
    }
}
