using System.Net;
using System.Threading;

namespace Remoting
{
  /// <summary>
  /// A client connected to a server transport.
  /// </summary>
  public class ClientInfo
  {
    private static int _lastID;

    public ClientInfo()
    {
      ID = Interlocked.Increment(ref _lastID);
    }

    public int ID { get; }

    /// <summary>
    /// API version agreed in the handshake; 0 until the handshake completes.
    /// </summary>
    public int NegotiatedAPI { get; set; }

    public EndPoint EndPoint { get; set; }
  }
}
