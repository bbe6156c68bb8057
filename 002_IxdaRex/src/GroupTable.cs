/*
 * Casts an object to XmlNode; a wrong runtime type throws InvalidCastException.
 */
using System.Xml;

namespace IxdaRex
{
    internal sealed class GroupTable
    {
        internal static XmlNode IncreaseConfig(object value)
        {
            return (XmlNode)value;
        }
    }
}
