namespace Remoting
{
  /// <summary>
  /// The target of the handlers that RemotableBase.InjectEventHandlers builds: each ArgsN method takes an
  /// event's N arguments and hands them on with the event's name.
  /// </summary>
  public class EventCallbackHelper
  {
    private readonly string _eventName;
    private readonly EventCallbackHandler _callback;

    public EventCallbackHelper(string eventName, EventCallbackHandler callback)
    {
      _eventName = eventName;
      _callback = callback;
    }

    public void Args0() => _callback(_eventName, new object[0]);

    public void Args1(object a1) => _callback(_eventName, new[] { a1 });

    public void Args2(object a1, object a2) => _callback(_eventName, new[] { a1, a2 });

    public void Args3(object a1, object a2, object a3) => _callback(_eventName, new[] { a1, a2, a3 });

    public void Args4(object a1, object a2, object a3, object a4) => _callback(_eventName, new[] { a1, a2, a3, a4 });

    public void Args5(object a1, object a2, object a3, object a4, object a5) => _callback(_eventName, new[] { a1, a2, a3, a4, a5 });

    public void Args6(object a1, object a2, object a3, object a4, object a5, object a6) => _callback(_eventName, new[] { a1, a2, a3, a4, a5, a6 });
  }
}
