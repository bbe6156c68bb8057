/*
 * Read-only machine and user details, plus a ReplaceRegistry method that returns a string.
 */
namespace IxdaRex {
    public interface NodeLoader {
        Seldevel.Common.ProductOS ProductOS { get; }
        FileEditor AboutInfo { get; }
        string AppDataFolder { get; }
        string ReplaceRegistry();
        string MachineName { get; }
        string Username { get; }
    }
}
