using System.Reflection;

namespace Remoting
{
  /// <summary>
  /// The API versions a peer speaks, offered in the handshake.
  /// </summary>
  public class APIInfo
  {
    public APIInfo(string description, int apiVersion, int lowestAPIVersion)
    {
      Description = description;
      APIVersion = apiVersion;
      LowestAPIVersion = lowestAPIVersion;
      AppVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
    }

    public string Description { get; }

    public int APIVersion { get; }

    public int LowestAPIVersion { get; }

    public string AppVersion { get; }
  }
}
