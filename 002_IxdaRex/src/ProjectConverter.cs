/*
 * Adds nothing beyond its inherited settings base and the packet-generator settings interface.
 */
namespace IxdaRex {
  
  
  public sealed class ProjectConverter : Seldevel.Settings.SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings {
    
    public ProjectConverter() {
    }
  }
}
