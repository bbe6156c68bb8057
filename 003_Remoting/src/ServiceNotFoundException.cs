using System;

namespace Remoting
{
  /// <summary>
  /// A message reached a server that has no service registered under the message's contract.
  /// </summary>
  public class ServiceNotFoundException : Exception
  {
    public ServiceNotFoundException(Message message)
      : base("Service not found: " + message.Contract + " (" + message.FunctionName + ")")
    {
    }

    /// <summary>
    /// Rebuilds the exception on the client from the text the server sent (see RemoteError.GetException).
    /// </summary>
    public ServiceNotFoundException(string message)
      : base(message)
    {
    }
  }
}
