using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Remoting
{
  /// <summary>
  /// The server's answer in the handshake: the agreed API version (0 with an Error when none fits)
  /// and the names of its singleton services.
  /// </summary>
  public class HandshakeResponse
  {
    public int NegotiatedAPI { get; set; }

    public string Error { get; set; }

    public int ClientID { get; set; }

    public Dictionary<string, string> ServiceSingletons { get; set; }

    public byte[] Serialize()
    {
      return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
    }

    public static HandshakeResponse Deserialize(byte[] bytes)
    {
      return JsonConvert.DeserializeObject<HandshakeResponse>(Encoding.UTF8.GetString(bytes));
    }
  }
}
