namespace Remoting
{
  /// <summary>
  /// Represent special protocol instructions.
  /// </summary>
  public enum TransportDirective : byte
  {
    /// <summary>
    /// Unrecognized directive.
    /// </summary>
    Unknown,

    /// <summary>
    /// Connection priming.
    /// </summary>
    Handshake,

    /// <summary>
    /// User message.
    /// </summary>
    Message
  }

}
