using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Remoting
{
  /// <summary>
  /// Event handlers by event name, safe to change while events are being invoked on other threads.
  /// </summary>
  public class EventCallbackMap : IEnumerable<KeyValuePair<string, List<Delegate>>>
  {
    private readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();
    private readonly Dictionary<string, Delegate> _firstCalled = new Dictionary<string, Delegate>();

    public void Add(string eventName, Delegate callback)
    {
      lock (_handlers)
      {
        if (!_handlers.TryGetValue(eventName, out var list))
          _handlers.Add(eventName, list = new List<Delegate>());

        list.Add(callback);
      }
    }

    public void Remove(string eventName, Delegate callback)
    {
      lock (_handlers)
      {
        if (_handlers.TryGetValue(eventName, out var list))
        {
          list.Remove(callback);

          if (list.Count == 0)
            _handlers.Remove(eventName);
        }
      }
    }

    /// <summary>
    /// Sets the handler that runs before the others of the event.
    /// </summary>
    public void SetFirstCalled(string eventName, Delegate callback)
    {
      lock (_handlers)
        _firstCalled[eventName] = callback;
    }

    public int GetCount(string eventName)
    {
      lock (_handlers)
        return _handlers.TryGetValue(eventName, out var list) ? list.Count : 0;
    }

    public bool ContainsKey(string eventName)
    {
      lock (_handlers)
        return _handlers.ContainsKey(eventName);
    }

    public void Clear()
    {
      lock (_handlers)
      {
        _handlers.Clear();
        _firstCalled.Clear();
      }
    }

    /// <summary>
    /// Calls the event's handlers with args, the first-called one first.
    /// </summary>
    public void Invoke(string eventName, object[] args)
    {
      var callbacks = new List<Delegate>();

      lock (_handlers)
      {
        if (_firstCalled.TryGetValue(eventName, out var first))
          callbacks.Add(first);

        if (_handlers.TryGetValue(eventName, out var list))
          callbacks.AddRange(list);
      }

      foreach (var callback in callbacks)
      {
        try
        {
          callback.DynamicInvoke(args);
        }
        catch (TargetInvocationException ex)
        {
          ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
      }
    }

    public IEnumerator<KeyValuePair<string, List<Delegate>>> GetEnumerator()
    {
      lock (_handlers)
        return _handlers.Select(kvp => new KeyValuePair<string, List<Delegate>>(kvp.Key, kvp.Value.ToList())).ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
