/*
 * Casts an object to System.Xml's XmlAttribute; other nodes, such as elements, throw
 * InvalidCastException.
 */
using Seldevel.PacketGenerator;
using System.Xml;
using NGraphics;

namespace IxdaRex
{
    internal sealed class ServerManager
    {
        internal static XmlAttribute IncreaseConfig(object value)
        {
            return (XmlAttribute)value;
        }
    }
}
