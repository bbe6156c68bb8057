namespace Remoting
{
  /// <summary>
  /// Bytes waiting to be written to the socket, with the directive that frames them.
  /// </summary>
  public class OutboxItem
  {
    public OutboxItem(byte[] bytes, TransportDirective directive)
    {
      Bytes = bytes;
      Directive = directive;
    }

    public byte[] Bytes { get; }

    public TransportDirective Directive { get; }
  }
}
