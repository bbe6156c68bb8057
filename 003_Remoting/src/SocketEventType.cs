namespace Remoting
{
  /// Socket event
  public enum SocketEventType
  {
    /// Notification of bytes being transmitted.
    Sent,

    /// Notification of a bytes being received.
    Received,

    /// General notification without any bytes being transferred.
    General,

    /// Notification of a fully serialized message beginning to transmit
    SendingMessage
  }

}
