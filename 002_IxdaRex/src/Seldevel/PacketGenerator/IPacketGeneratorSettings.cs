namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// Settings of one packet generator; PacketGenInfo.CreateSettings makes them and the
    /// collector settings keep them as JSON.
    /// </summary>
    public interface IPacketGeneratorSettings
    {
    }
}
