/*
 * Holds a license, its key string and an ActionService, each set once in the constructor and kept
 * in readonly fields.
 */
namespace IxdaRex {
  public sealed class OutlineOptions {
    
    public OutlineOptions(Seldevel.Licensing.ILicense license, string licenseKey, ActionService actionService) {
      this.license = license;
      this.licenseKey = licenseKey;
      this.actionService = actionService;
    }
    
    private readonly Seldevel.Licensing.ILicense license;
    
    private readonly string licenseKey;
    
    private readonly ActionService actionService;
  }
}
