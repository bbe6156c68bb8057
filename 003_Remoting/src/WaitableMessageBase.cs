using System;

namespace Remoting
{
  /// <summary>
  /// A sent message whose response is awaited, completed by the response or by a disconnect.
  /// </summary>
  public abstract class WaitableMessageBase
  {
    protected WaitableMessageBase(int messageID)
    {
      MessageID = messageID;
    }

    public int MessageID { get; }

    public abstract bool IsComplete { get; }

    public abstract void SetResult(object result);

    public abstract void SetException(Exception exception);

    public abstract void SetCancelled();
  }
}
