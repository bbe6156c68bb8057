using System;
using System.Threading.Tasks;

namespace Remoting
{
  public class WaitableMessage<T> : WaitableMessageBase
  {
    public WaitableMessage(int messageID)
      : base(messageID)
    {
    }

    /// <summary>
    /// Continuations run off the transport's reader thread, so an awaiting caller may send and wait again.
    /// </summary>
    public TaskCompletionSource<T> TaskCompletionSource { get; } = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

    public override bool IsComplete => TaskCompletionSource.Task.IsCompleted;

    public override void SetResult(object result)
    {
      if (result == null)
        TaskCompletionSource.TrySetResult(default(T));
      else if (result is T)
        TaskCompletionSource.TrySetResult((T)result);
      else
        TaskCompletionSource.TrySetException(new InvalidCastException("Response of type " + result.GetType().FullName + " is not a " + typeof(T).FullName));
    }

    public override void SetException(Exception exception)
    {
      TaskCompletionSource.TrySetException(exception);
    }

    public override void SetCancelled()
    {
      TaskCompletionSource.TrySetCanceled();
    }
  }
}
