/*
 * Delegate receiving one PacketInformation; returns nothing.
 */
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public delegate void XmlFileScope (PacketInformation packet);
}
