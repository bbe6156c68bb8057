using System.Text;
using Newtonsoft.Json;

namespace Remoting
{
  /// <summary>
  /// The client's offer in the handshake: its app and the API versions it speaks.
  /// </summary>
  public class HandshakeRequest
  {
    /// <summary>
    /// Version of this remoting protocol; the server answers only version 1.
    /// </summary>
    public int RemotingVersion { get; set; } = 1;

    public string AppVersion { get; set; }

    public string PeerDescription { get; set; }

    public int APIVersion { get; set; }

    public int LowestAPIVersion { get; set; }

    public byte[] Serialize()
    {
      return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
    }

    public static HandshakeRequest Deserialize(byte[] bytes)
    {
      return JsonConvert.DeserializeObject<HandshakeRequest>(Encoding.UTF8.GetString(bytes));
    }
  }
}
