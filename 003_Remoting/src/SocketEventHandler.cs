namespace Remoting
{

  /// Notification of a socket event
  public delegate void SocketEventHandler( SocketEventType type, string eventMessage, int bytes, int outboxItems );

}
