/*
 * Declares an empty settings class combining SettingsBase with IPacketGeneratorSettings.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IxdaRex
{
    public sealed class PcitureEditor : SettingsBase, IPacketGeneratorSettings
    {
    }
}
