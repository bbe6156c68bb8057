namespace Remoting
{
  /// <summary>
  /// The payload of one message read from the socket, waiting to be deserialized.
  /// </summary>
  public class InboxItem
  {
    public byte[] Bytes { get; set; }
  }
}
