/*
 * Sealed settings class for the packet generator whose only own member is an empty constructor.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IxdaRex
{
    public sealed class ActivityFactory: SettingsBase, IPacketGeneratorSettings
    {
				public ActivityFactory()
				{
		}
    }
}
