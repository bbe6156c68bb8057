/*
 * Connects to a TCP server and exchanges frames made of a one-byte directive, a four-byte payload
 * length and the payload. Connect starts a sender thread that drains the outbox, an inbox
 * processor and up to four action dispatchers. Once the socket opens it also starts a reader,
 * queues a handshake request and waits up to 30 seconds for the reader to complete the handshake
 * task. Message frames travel reader → inbox → processor, which deserializes them with the
 * serializer for the negotiated API version and routes them to the Remotable registered for their
 * contract. Dispose completes all three queues and cancels the shared token so the service loops
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Remoting
{
  public class BasicTcpClient : IClientTransport, IDisposable
  {
    /// <summary>
    /// Registered remotables keyed by ContractID; the inbox processor looks up each incoming
    /// message's Contract here to find its receiver.
    /// </summary>
    private ConcurrentDictionary<string, Remotable> _services = new ConcurrentDictionary<string, Remotable>();
    /// <summary>
    /// Consumed only by the MessageSender thread, so a frame's header and body are never
    /// interleaved with another frame's writes.
    /// </summary>
    private BlockingCollection<OutboxItem> _outbox = new BlockingCollection<OutboxItem>();
    /// <summary>
    /// Raw payloads of Message frames handed from the reader to MessageProcessor, which keeps
    /// deserialization and dispatch off the socket read loop.
    /// </summary>
    private BlockingCollection<InboxItem> _inbox = new BlockingCollection<InboxItem>();
    /// <summary>
    /// Shared by all dispatcher threads; whichever thread is free takes the next queued action.
    /// </summary>
    private BlockingCollection<Action> _messageDispatcherQueue = new BlockingCollection<Action>();
    /// <summary>
    /// Filled from the server's handshake response and null until then, which
    /// GetSingletonServiceIDByName treats as an incomplete handshake.
    /// </summary>
    private Dictionary<string, string> _serverSingletonsServices = null;
    private APIInfo _apiInfo;
    private CancellationTokenSource _cancelToken = new CancellationTokenSource();
    private ContractHelper _contractHelper;
    /// <summary>
    /// Completed by the reader when the server answers the handshake, with the negotiated API on
    /// success or with the server's error. RunContinuationsAsynchronously keeps Connect's
    /// continuation from running inline on the reader thread.
    /// </summary>
    private TaskCompletionSource<int> _handshakeTaskResult = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
    private TcpClient _client;
    private string _serverHost;
    private NetworkStream _clientStream;
    /// <summary>
    /// One directive byte plus a four-byte Int32 length in BitConverter's native byte order.
    /// </summary>
    private const int HEADER_SIZE = 5;

    public event Action<Message> TraceMessage;

    public BasicTcpClient(APIInfo apiInfo)
    {
      _apiInfo = apiInfo;
      // Instance.Helpers holds only the side that ContractHelper.Init was called with. Init must
      // therefore have run with ConstructType.Client before this constructor, or this lookup
      // throws.
      _contractHelper = ContractHelper.Instance.Helpers[ConstructType.Client];
    }

    public bool IsConnected { get; private set; } = false;

    /// <summary>
    /// Zero until a successful handshake; it selects the serializer for every message sent or
    /// received.
    /// </summary>
    public int NegotiatedAPI { get; private set; }

    public string GetSingletonServiceIDByName(string name)
    {
      if (_serverSingletonsServices == null)
        throw new Exception("Client did not complete a handshake properly and is missing the singleton service registery");

      string serviceId = null;

      if (_serverSingletonsServices.TryGetValue(name, out serviceId))
        return serviceId;

      throw new Exception("Client does not have a registered singleton service by name of " + name);
    }


    public event EventHandler<Exception> ContextExceptionEvent;
    public event MessageReceivedHandler MessageReceivedEvent;
    public event ConnectionChangedHandler ConnectionChangedEvent;
    public event EventHandler SocketReceivedEvent;

    public string GetAddress()
    {
      return _serverHost;
    }

    /// <summary>
    /// LongRunning hints the scheduler to give each blocking loop its own thread instead of holding
    /// a pool thread.
    /// </summary>
    private void StartServicerThread(Action act)
    {
      Task.Factory.StartNew(act, TaskCreationOptions.LongRunning);
    }

    public async Task Connect(string host, int port, bool onlyForConnectionVerification = false)
    {
      // Disconnect does nothing unless already connected, so a first connect skips straight on.
      if (IsConnected)
        Disconnect();

      _serverHost = host.Trim() + ":" + port;


      // These loops start before the socket exists and simply block on their empty queues until
      // items arrive.
      StartServicerThread(MessageSender);
      StartServicerThread(MessageProcessor); // Don't need a lot of thread for this.


      // A verification-only connection starts no dispatchers, so actions queued through
      // DispatchAction are not run. Otherwise the count is the core count capped at four: two
      // cores give two dispatchers, eight cores give four.
      if (!onlyForConnectionVerification)
      {
        int actionDispatcherThreadCount = Math.Min(4, Environment.ProcessorCount);
        for (int i = 0; i < actionDispatcherThreadCount; i++)
        {
          // Copies the index so each lambda captures its own number, from 1 to the thread count,
          // rather than the shared loop variable.
          var threadNum = i + 1;
          StartServicerThread(() => ActionDispatcherService(threadNum));
        }
      }


      _client = new TcpClient();


      try
      {
        await _client.ConnectAsync(host, port);

        _clientStream = _client.GetStream();

        // The reader must be running before the handshake is sent, because the reader is what
        // completes _handshakeTaskResult.
        StartServicerThread(ReadMessages);

        SendHandshake();

        var delayTask = Task.Delay(TimeSpan.FromSeconds(30));
        // If the 30-second delay finishes before the handshake task, the connect attempt fails
        // with a timeout.
        var combinedTask = await Task.WhenAny(delayTask, _handshakeTaskResult.Task); // Wait for completion of either task -> indicator of timeout or successful handshake

        if (combinedTask == delayTask)
          throw new Exception("Timeout while connecting to service");
      }
      catch (SocketException)
      {
        // A forceful disconnect raises an event only if IsConnected was already true; the original
        // socket exception is then rethrown to the caller.
        Disconnect(true);
        throw;
      }
    }

    private void ActionDispatcherService(int threadNum)
    {
      Thread.CurrentThread.Name = "Remoting/TcpClient/ActionDispatcher/Thread_" + threadNum;

      // GetConsumingEnumerable blocks until work arrives and ends only once Dispose calls
      // CompleteAdding; the outer loop then sees the cancelled token and exits.
      while (!_cancelToken.IsCancellationRequested)
      {
        foreach (var action in _messageDispatcherQueue.GetConsumingEnumerable())
          action();
      }
    }

    public void DispatchAction(Action act)
    {
      // Every Action<> that comes here could potentially need a return type, but also here they need to get serialized to be sent over. So for this basic TCP implementation, we don't do anything with those return values and just make them all Actions -> meaning that Async calls will always return null.
      _messageDispatcherQueue.TryAdd(act);
    }

    /// <summary>
    /// Reads one header and one payload per pass until cancelled. Message frames go to the inbox,
    /// and Handshake frames are handled inline. A failed read or a negative length ends the loop
    /// with a forceful disconnect. An unknown directive byte throws out of the loop.
    /// </summary>
    private async void ReadMessages()
    {
      Thread.CurrentThread.Name = "Remoting/TcpClient/MessageReader";
      var header = new byte[5]; // Directive (1 byte) plus length (4 bytes)

      int bytesreceived = 0;
      int payloadSize = 0;



      while (!_cancelToken.IsCancellationRequested)
      {
        // A result of -1 from ReadBytesAsync is treated as the connection having closed or failed.
        bytesreceived = await TransportHelper.ReadBytesAsync(_clientStream, header, 5).ConfigureAwait(false);

        if (bytesreceived == -1)
        {
          Disconnect(true); // Forceful disconnection from read attempt meaning possible network interruption or a shutting down server.
          return;
        }

        if (_cancelToken.IsCancellationRequested)
          return;


        // The first byte indicates the type of transport message
        var directive = (TransportDirective)header[0];

        if (directive != TransportDirective.Message && directive != TransportDirective.Handshake)
          throw new Exception("TCP message framing exception: did not receive the expected TransportDirective.Message or TransportDirective.Handshake byte marker");

        // Next four bytes is the true message size
        payloadSize = BitConverter.ToInt32(header, 1);

        if (payloadSize < 0)
        {
          Disconnect(true); // Malformed frame length, the stream can no longer be read reliably.
          return;
        }

        var payload = await ReadPayloadAsync(payloadSize).ConfigureAwait(false);

        if (payload == null)
        {
          Disconnect(true); // Forceful disconnection from read attempt meaning possible network interruption or a shutting down server.
          return;
        }

        if (_cancelToken.IsCancellationRequested)
          return;

        if (directive == TransportDirective.Message)
        {
          // After Dispose has called CompleteAdding, TryAdd would throw, so late payloads are
          // dropped instead.
          if (!_inbox.IsAddingCompleted)
            _inbox.TryAdd(new InboxItem() { Bytes = payload });
        }
        else if (directive == TransportDirective.Handshake)
        {
          // Client initiates handshake with an empty payload...server response indicates errors or negotiated values
          if (payload.Length == 0)
          {
            // Client's request
            SendHandshake();
          }
          else
          {
            // Server's response
            var handshakeResponse = HandshakeResponse.Deserialize(payload);

            // A positive API number means the server accepted; zero or less means it refused, and
            // Error carries the reason.
            if (handshakeResponse.NegotiatedAPI > 0)
            {
              NegotiatedAPI = handshakeResponse.NegotiatedAPI;
              _serverSingletonsServices = handshakeResponse.ServiceSingletons;

              // Keeps SetResult from being called twice; a later accepting response still
              // refreshes NegotiatedAPI and the singleton map but raises no second Connected
              // event.
              if (!_handshakeTaskResult.Task.IsCompleted)
              {
                IsConnected = true;
                ConnectionChangedEvent?.Invoke(this, ConnectionState.Connected);
                _handshakeTaskResult.SetResult(NegotiatedAPI);
              }
            }
            else
            {
              // The server is sending a response that indicates an error... the handshake will not complete successfully
              if (!_handshakeTaskResult.Task.IsCompleted)
              {
                _handshakeTaskResult.SetException(new Exception(handshakeResponse.Error));
                break; // Exit the cancel token request loop, client is done reading.
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads exactly payloadSize bytes in chunks of at most 81920, so memory grows only as bytes
    /// arrive. For 200000 bytes the reads are 81920, 81920 and 36160. A zero length makes one
    /// zero-count read and yields an empty array, the empty handshake payload tested above.
    /// </summary>
    private async Task<byte[]> ReadPayloadAsync(int payloadSize)
    {
      // Read in chunks so memory grows only as data actually arrives.
      var chunk = new byte[Math.Min(payloadSize, 81920)];
      var remaining = payloadSize;

      using (var buffer = new MemoryStream())
      {
        do
        {
          var count = Math.Min(remaining, chunk.Length);

          if (await TransportHelper.ReadBytesAsync(_clientStream, chunk, count).ConfigureAwait(false) == -1)
            return null;

          buffer.Write(chunk, 0, count);
          remaining -= count;
        }
        while (remaining > 0);

        return buffer.ToArray();
      }
    }

    /// <summary>
    /// Queued rather than written directly, so the handshake goes out on the sender thread in order
    /// with other frames.
    /// </summary>
    private void SendHandshake()
    {
      var handshakeRequest = new HandshakeRequest()
      {
        AppVersion = _apiInfo.AppVersion,
        PeerDescription = _apiInfo.Description,
        APIVersion = _apiInfo.APIVersion,
        LowestAPIVersion = _apiInfo.LowestAPIVersion
      };

      _outbox.TryAdd(new OutboxItem(handshakeRequest.Serialize(), TransportDirective.Handshake));
    }

    /// <summary>
    /// Serializes on the caller's thread with the serializer for the current NegotiatedAPI, which
    /// is 0 before the handshake; only framing and writing happen on the sender thread.
    /// </summary>
    public void SendMessageAsync(Message message)
    {
      var serializer = _contractHelper.GetSerializer(NegotiatedAPI);
      _outbox.TryAdd(new OutboxItem(message.Serialize(serializer), TransportDirective.Message));
    }

    private void MessageProcessor()
    {
      Thread.CurrentThread.Name = "Remoting/TcpClient/InboxProcessor";

      try
      {
        foreach (var msg in _inbox.GetConsumingEnumerable())
        {
          try
          {
            // Fetched per message, so frames processed after the handshake use the negotiated
            // version.
            var serializer = _contractHelper.GetSerializer(NegotiatedAPI);

            var message = Message.Deserialize(serializer, msg.Bytes);

            if (message != null)
            {
              if (TraceMessage == null)
              {
              }
              else
                TraceMessage(message);

              try
              {
                // A registered contract gets the message. An event for a contract with no local
                // receiver makes the client send an unsubscribe so the server stops sending it.
                // MessageReceivedEvent fires in both cases.
                if (_services.TryGetValue(message.Contract, out Remotable remotable))
                  remotable.ReceivedMessage(message);
                else if (message.Type == MessageType.InvokeEvent)
                {
                  // Remotable service not registered here...still in the service. The Service will still send events.
                  // If this client does not do anything with the event, ignore it.

                  var connectionMessage = new Message(MessageType.EventUnscubscribe, message.Contract, message.FunctionName);
                  SendMessageAsync(connectionMessage);

                }

                MessageReceivedEvent?.Invoke(message);
              }
              catch (Exception ex)
              {
                ContextExceptionEvent?.Invoke(this, ex);
              }
            }
            else
              ContextExceptionEvent?.Invoke(this, new Exception("Null message deserialization: " + Convert.ToBase64String(msg.Bytes)));
          }
          catch (Exception ex)
          {
            // Errors are reported through ContextExceptionEvent and the loop continues, so one bad
            // payload does not stop processing.
            ContextExceptionEvent?.Invoke(this, ex);
          }
        }
      }
      catch (OperationCanceledException)
      {

      }
    }

    private void MessageSender()
    {
      Thread.CurrentThread.Name = "Remoting/TcpClient/OutboxSender";

      try
      {
        foreach (var msg in _outbox.GetConsumingEnumerable()) // This will block while waiting for items to be added
        {
          try
          {
            // Frames dequeued while there is no stream are discarded, not requeued.
            if (_clientStream != null)
            {
              var payload = new byte[HEADER_SIZE];       // Directive (1 byte) plus length (4 bytes)

              payload[0] = (byte)msg.Directive;
              // A 300-byte body yields a header of the directive byte followed by the four bytes
              // of Int32 300.
              var lengthBytes = BitConverter.GetBytes(msg.Bytes.Length);
              lengthBytes.CopyTo(payload, 1);

              _clientStream.Write(payload, 0, HEADER_SIZE);
              _clientStream.Write(msg.Bytes, 0, msg.Bytes.Length);
              _clientStream.Flush();
            }
          }
          catch (Exception ex)
          {
            if (ContextExceptionEvent != null)
              ContextExceptionEvent(this, ex);
          }
        }
      }
      catch (OperationCanceledException)
      {
      }
    }

    public void Disconnect()
    {
      Disconnect(false);
    }

    /// <summary>
    /// Only the first call after a connect clears IsConnected, disposes the stream and raises
    /// ConnectionChangedEvent. Remotables disposing themselves on ForcefullyDisconnected react to
    /// that event.
    /// </summary>
    private void Disconnect(bool wasForceful)
    {
      if (!IsConnected)
        return;

      IsConnected = false;

      // Exceptions from disposing the stream are swallowed so the state-change event still fires.
      try { _clientStream?.Dispose(); } catch { }

      ConnectionChangedEvent?.Invoke(this, wasForceful ? ConnectionState.ForcefullyDisconnected : ConnectionState.GracefullyDisconnected);
    }

    public void Dispose()
    {
      // The token doubles as a disposed flag, making repeat calls no-ops; completing the queues
      // lets each consumer loop drain and end.
      if (_cancelToken.IsCancellationRequested)
        return;

      _inbox.CompleteAdding();
      _outbox.CompleteAdding();
      _messageDispatcherQueue.CompleteAdding();
      _cancelToken.Cancel();

      Disconnect();
    }

    public void UnregisterRemotable(Remotable service)
    {
      Remotable remotable = null;
      _services.TryRemove(service.ContractID, out remotable);
    }

    public void RegisterRemotable(Remotable service)
    {
      // TryAdd keeps the first remotable registered under a ContractID; a later one with the same
      // ID is not routed to.
      _services.TryAdd(service.ContractID, service);
    }
  }
}
