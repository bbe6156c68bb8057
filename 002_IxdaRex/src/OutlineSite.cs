/*
 * Settings class combining SettingsBase with the packet-generator settings interface, adding no
 * members.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Foundation;

namespace IxdaRex
{
    public sealed class OutlineSite : SettingsBase, IPacketGeneratorSettings
    {
        public OutlineSite()
        {
        }
    }
}
