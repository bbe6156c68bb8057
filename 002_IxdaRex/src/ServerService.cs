namespace IxdaRex
{
    /// <summary>
    /// Serves as a settings type for packet generators.
    /// </summary>
    public sealed class ServerService : Seldevel.Settings.SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
    {
    }
}
