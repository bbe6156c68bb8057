/*
 * Client-side proxy base for a remote contract: calls become InvokeFunction messages sent through
 * an IClientTransport and awaited through waitable entries keyed by message ID. The transport
 * routes incoming messages to ReceivedMessage. ReceivedMessage hands invocations and events to the
 * transport's dispatcher threads and completes waiting calls from responses. An event name is
 * subscribed on the server when its first handler is added, withdrawn when its last is removed,
 * and resubscribed when the connection returns; a forceful disconnect disposes the proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Remoting
{
  public abstract class Remotable : RemotableBase
  {
    private IClientTransport _transport;

    public event EventHandler<Exception> ContextExceptionEvent;
    private static System.Object syncRoot = new System.Object();

    /// <summary>
    /// Leaves the transport unset; SetTransport must run before any call, since CheckUsable reads
    /// Transport.IsConnected.
    /// </summary>
    public Remotable()
    {
    }

    public Remotable(string contractID, IClientTransport transport)
    {
      ContractID = contractID;
      SetTransport(transport);
    }

    public IClientTransport Transport => _transport;

    /// <summary>
    /// Registers under the current ContractID, so ContractID must be set before this is called.
    /// </summary>
    public virtual void SetTransport(IClientTransport transport)
    {
      _transport = transport;

      _transport.RegisterRemotable(this);
      _transport.ConnectionChangedEvent += OnConnectionChanged;
    }

    /// <summary>
    /// Runs on a dispatcher thread. It finds a public method by name and invokes it with the
    /// message args, replying with its return value or with a RemoteError when no such method
    /// exists. An exception thrown by the method goes to ContextExceptionEvent and no response is
    /// sent.
    /// </summary>
    private void ProcessMessage(Message message)
    {
      try
      {
        if (message.Type == MessageType.InvokeFunction && !string.IsNullOrEmpty(message.FunctionName))
        {
          object resultObj = null;
          var type = GetType();

          var method = type.GetMethod(message.FunctionName);

          if (method != null)
            resultObj = method.Invoke(this, message.Args);
          else
            resultObj = new RemoteError(new Exception("Method [" + message.FunctionName + "]: could not be found."));

          _transport.SendMessageAsync(Message.CreateResponse(message, resultObj));
        }
        else if (message.Type == MessageType.InvokeEvent)
        {
          // Raises the local handlers registered under the event name with the server's arguments.
          _eventHandlers.Invoke(message.FunctionName, message.Args);
        }
      }
      catch (Exception ex)
      {
        ContextExceptionEvent?.Invoke(this, ex);
      }
    }

    protected void DoRemoteFunction(string functionName, params object[] args)
    {
      CheckUsable();

      try
      {
        // Blocks the caller until the response arrives; the result itself is discarded.
        var responseObject = this.DoRemoteFunctionAsync<object>(functionName, args).GetAwaiter().GetResult();
      }
      catch (AggregateException ex)
      {
        throw ex.InnerException;
      }
    }

    protected T DoRemoteFunction<T>(string functionName, params object[] args)
    {
      CheckUsable();

      var task = this.DoRemoteFunctionAsync<T>(functionName, args);

      try
      {
        return task.GetAwaiter().GetResult();
      }
      catch (AggregateException ex)
      {
        throw ex.InnerException;
      }
    }

    protected void DoRemoteFunctionNoWait(string functionName, params object[] args)
    {
      CheckUsable();

      // The returned task is discarded, so its failure is never observed.
      _ = this.DoRemoteFunctionAsync<object>(functionName, args);
    }

    protected Task DoRemoteFunctionAsync(string functionName, params object[] args)
    {
      CheckUsable();

      return this.DoRemoteFunctionAsync<object>(functionName, args);
    }

    protected Task<T> DoRemoteFunctionAsync<T>(string functionName, params object[] args)
    {
      CheckUsable();

      var msg = new Message(MessageType.InvokeFunction, ContractID, functionName, args);

      var wm = new WaitableMessage<T>(msg.MessageID);

      // The waitable is stored before sending, so even a fast response finds it; if the table is
      // missing or the ID already exists, the task is cancelled and nothing is sent.
      if (_waitableMessages?.TryAdd(msg.MessageID, wm) == true)
      {
        _transport.SendMessageAsync(msg);
      }
      else
      {
        wm.SetCancelled();
      }

      return wm.TaskCompletionSource.Task;
    }

    /// <summary>
    /// Called on the transport's inbox thread. Invocations and events are queued to the dispatcher
    /// so slow handlers do not hold up the inbox, while responses are completed right here.
    /// </summary>
    public void ReceivedMessage(Message message)
    {
      CheckUsable();

      if (message.Type == MessageType.InvokeFunction || message.Type == MessageType.InvokeEvent)
      {
        // This message needs to be dispatched to another thread
        _transport.DispatchAction(() => ProcessMessage(message));
      }
      else if (message.Type == MessageType.Response)
      {
        // All of these responses are "waitable"
        WaitableMessageBase wm = null;
        // Removing the entry means a response completes its waiter at most once; unmatched
        // responses go to HandleMissingRemoteMessage.
        if (_waitableMessages?.TryRemove(message.MessageID, out wm) == true)
        {
          if (message.Error != null)
          {
            wm.SetException(message.Error.GetException());
          }
          else
          {
            var singleResult = message.GetSingleResult();

            // A returned proxy is attached to this transport, so it registers under its own
            // ContractID and can make calls.
            if (singleResult is Remotable)
            {
              ((Remotable)singleResult).SetTransport(this.Transport);
            }

            wm.SetResult(singleResult);
          }
        }
        else
        {
          HandleMissingRemoteMessage(message);
        }
      }
    }


    /// <summary>
    /// Thrown inside the transport's inbox processor, these exceptions surface through the
    /// transport's ContextExceptionEvent; a disposed proxy ignores unmatched responses.
    /// </summary>
    protected virtual void HandleMissingRemoteMessage(Message message)
    {
      if (!this.IsDisposed)
      {
        if (message.Error != null)
        {
          throw new Exception(string.Format("Exception from service in response to '{0}' on '{1}'", message.FunctionName, message.Contract), message.Error.GetException());
        }
        else
        {
          throw new Exception(string.Format("Could not find waitable message of ID {0}, message function {1}, contract {2}", message.MessageID, message.FunctionName, message.Contract));
        }
      }
    }

    /// <summary>
    /// Any notification while connected resubscribes every event name; a forceful drop disposes the
    /// proxy, while a graceful one leaves it as is.
    /// </summary>
    private void OnConnectionChanged(IClientTransport transport, ConnectionState state)
    {
      if (transport.IsConnected)
      {
        ResubscribeEvents();
      }
      else if (state == ConnectionState.ForcefullyDisconnected)
      {
        Dispose();
      }
    }

    public void ResubscribeEvents()
    {
      CheckUsable();

      foreach (var eh in _eventHandlers)
      {
        var msg = new Message(MessageType.EventSubscribe, ContractID, eh.Key);

        _transport.SendMessageAsync(msg);
      }
    }

    public void SubscribeEventFirstCalled(string eventName, Delegate callback)
    {
      CheckUsable();

      _eventHandlers.SetFirstCalled(eventName, callback);
    }

    /// <summary>
    /// eventName defaults to the caller's member name; only the first handler for a name sends
    /// EventSubscribe, so a second handler on the same event is recorded locally only.
    /// </summary>
    public void SubscribeEvent(Delegate callback, [CallerMemberName]string eventName = null)
    {
      CheckUsable();

      _eventHandlers.Add(eventName, callback);

      if (_eventHandlers.GetCount(eventName) == 1)
      {
        var msg = new Message(MessageType.EventSubscribe, ContractID, eventName);

        _transport.SendMessageAsync(msg);
      }
    }

    /// <summary>
    /// Disposal is checked before connection, so a disposed proxy reports that even when
    /// disconnected; passing false returns the result instead of throwing.
    /// </summary>
    protected bool CheckUsable(bool throwExIfUnusable = true)
    {
      if (IsDisposed)
      {
        if (throwExIfUnusable)
          throw new OperationCanceledException($"{GetType().FullName} remotable service is disposed");
        else
          return false;
      }

      if (!Transport.IsConnected)
      {
        if (throwExIfUnusable)
          throw new OperationCanceledException($"{GetType().FullName} remotable service's transport is not connected");
        else
          return false;
      }

      return true;
    }

    /// <summary>
    /// Returns quietly when unusable; EventUnscubscribe is sent only once the last handler for the
    /// name is removed.
    /// </summary>
    public void UnsubscribeEvent(Delegate callback, [CallerMemberName]string eventName = null)
    {
      if (!CheckUsable(false))
        return;

      if (_eventHandlers.ContainsKey(eventName))
      {
        _eventHandlers.Remove(eventName, callback);

        if (_eventHandlers.GetCount(eventName) == 0)
        {
          var msg = new Message(MessageType.EventUnscubscribe, ContractID, eventName);

          _transport.SendMessageAsync(msg);
        }
      }
    }

    /// <summary>
    /// Removes the proxy from the transport's routing table before base disposal, so later messages
    /// for its contract no longer reach it.
    /// </summary>
    public override void Dispose()
    {
      if (!IsDisposed)
      {
        if (_transport != null)
        {
          _transport.UnregisterRemotable(this);
        }
      }

      base.Dispose();
    }

  }

}
