/*
 * Runs a TCP server on the loopback address that carries remoting messages between connected
 * clients and the services registered with it. An accept loop starts one reader per connection,
 * and each frame is a one-byte directive and a four-byte length followed by the payload. A client
 * must first complete a version handshake. After that its Message frames are deserialized with the
 * serializer for the negotiated API and queued to up to four dispatcher threads, which call the
 * service whose contract ID matches. All outgoing frames pass through one outbox drained by a
 * single sender thread, and Shutdown ends these loops through a shared cancellation token and by
 * completing both queues.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Remoting
{
    public class ServerTransport
    {
        /// <summary>
        /// Every handshake negotiation reads this, so it is set in the BasicTcpServer constructor.
        /// </summary>
        public APIInfo APIInfo;

        public ServerTransport()
        {
        }

        /// <summary>
        /// Each side advertises a current and a lowest version, and the lower current version is
        /// chosen if the other side still accepts it. With a server at 3 and lowest 1, a client at
        /// 5 with lowest 2 gets 3, a client at 2 gets 2, and a client at 5 with lowest 4 gets 0 and
        /// an error text.
        /// </summary>
        protected HandshakeResponse NegotiateHandshake (HandshakeRequest handshake)
        {
            var response = new HandshakeResponse();
            response.NegotiatedAPI = 0;

            if (handshake.RemotingVersion == 1) // could do backwards compatible code here if version ever increments in future
            {
                int clientAPIVersion = handshake.APIVersion;
                int clientLowestAPIVersion = handshake.LowestAPIVersion;
                if (clientAPIVersion == APIInfo.APIVersion)
                    response.NegotiatedAPI = APIInfo.APIVersion;

                else if (clientAPIVersion > APIInfo.APIVersion)
                { // server could be newer API
                    if (APIInfo.APIVersion >= clientLowestAPIVersion)
                        response.NegotiatedAPI = APIInfo.APIVersion;

                }
                else if (clientAPIVersion < APIInfo.APIVersion)
                { // server could be older API
                    if (clientAPIVersion >= APIInfo.LowestAPIVersion)
                        response.NegotiatedAPI = clientAPIVersion;
                }
            }

            if (response.NegotiatedAPI == 0)
                response.Error = "Client/Server versions are incompatible";
            return response;
        }
    }

    /// <summary>
    /// Outbox entry that pairs a frame's payload and directive with the client it is written to.
    /// </summary>
    class ServerOutBoxItem : OutboxItem
    {
        public BasicClientInfo Client;

        public ServerOutBoxItem (BasicClientInfo client, byte[] bytes, TransportDirective directive) : base (bytes, directive)
            {
            Client = client;
            }
        }

    /// <summary>
    /// Server-side state of one connection: the socket, its stream, and the remote endpoint, which
    /// is copied when the socket is assigned.
    /// </summary>
    class BasicClientInfo : ClientInfo
    {
        TcpClient _tcpClient;

        public BasicClientInfo ()
            {
            }

        public TcpClient TcpClient { get { return _tcpClient; }
            set {
                _tcpClient = value;
                EndPoint = value?.Client?.RemoteEndPoint;
                } }
        public NetworkStream Steam { get; set; }
        }

    /// <summary>
    /// Class for setting up a basic Tcp server in .NET.
    /// 
    /// Must call start transport to start listening for TCP client connections
    /// </summary>
    public class BasicTcpServer : ServerTransport, IServerTransport
    {
        TcpListener tcpListener;
        Task _listenForClientsTask;
        /// <summary>
        /// Shared by all loops. Once it is cancelled, readers stop after their current message and
        /// connect and disconnect events are no longer raised.
        /// </summary>
        CancellationTokenSource _cancelToken = new CancellationTokenSource ();
        /// <summary>
        /// Holds outgoing frames. Only MessageOutboxSender writes to client streams, so a header
        /// and its payload are never split by another frame.
        /// </summary>
        BlockingCollection<ServerOutBoxItem> _outbox = new BlockingCollection<ServerOutBoxItem> ();
        /// <summary>
        /// Connected clients keyed by ID. Each reader adds its own entry, and RemoveClient removes
        /// it.
        /// </summary>
        ConcurrentDictionary<int, BasicClientInfo> _clients = new ConcurrentDictionary<int, BasicClientInfo> ();
        ContractHelper _contractHelper;
        /// <summary>
        /// Maps contract ID to service and is used to route each incoming message by its Contract.
        /// </summary>
        ConcurrentDictionary<string, RemotableService> _services = new ConcurrentDictionary<string, RemotableService>();
        /// <summary>
        /// Maps service name to contract ID for singletons; a copy goes to each client in the
        /// handshake response.
        /// </summary>
        ConcurrentDictionary<string, string> _serviceSingletons = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Service calls waiting for a dispatcher thread, so a slow service never holds up the
        /// reading of a connection.
        /// </summary>
        BlockingCollection<Action> _serviceMessageQueue = new BlockingCollection<Action>();

        /// <summary>
        /// Creates a Basic Tcp server
        /// </summary>

        public BasicTcpServer (APIInfo apiInfo)
        {
            APIInfo = apiInfo;
            _contractHelper = ContractHelper.Instance.Helpers [ConstructType.Server];
        }

        #region callbacks

        public event ClientMessageReceivedHandler MessageReceivedEvent;
        public event Action<Message> TraceMessage;
        public event EventHandler<Exception> ContextExceptionEvent;
        public event SocketEventHandler SocketEventOccured;
        public event ClientChangedHandler ClientDisconnectedEvent,
            ClientConnectedEvent, ClientConnectionStartedEvent;

        #endregion

        #region connection

        /// <summary>
        /// Start the transport on a port
        /// </summary>
        public void Start(int port)
        {
            var ipAddress = System.Net.IPAddress.Loopback;
            tcpListener = new TcpListener(ipAddress, port);
            tcpListener.Start(); // bound before Start returns, so a client may connect at once

            Task.Factory.StartNew(ListenForClients, TaskCreationOptions.LongRunning);

            Task.Factory.StartNew(MessageOutboxSender, TaskCreationOptions.LongRunning);

            // Starts one dispatcher per processor, up to four: eight processors give four threads,
            // and two processors give two.
            for (int k = 0; k < Math.Min(4, Environment.ProcessorCount); k++)
                {
                // C# shares a for-loop variable across iterations, so its value is copied for each
                // lambda, giving thread numbers 1 to n.
                int threadNum = k+1;
                Task.Factory.StartNew(() => ServiceMessageDispatcher(threadNum), TaskCreationOptions.LongRunning);
                }
        }

        void ServiceMessageDispatcher (int threadNum)
            {
            Thread.CurrentThread.Name = "Remoting/TcpServer/ServiceMessageDispatcher/Thread_" + threadNum;
            // The inner loop blocks for work and ends once the queue is completed and empty. The
            // outer check then ends the thread, because Shutdown cancels before it completes the
            // queue.
            while (!_cancelToken.IsCancellationRequested)
                foreach (Action a in _serviceMessageQueue.GetConsumingEnumerable())
                    {
                    try
                        {
                        a();
                        }
                    catch (Exception ex)
                        {
                        // A failing service call is reported, and the thread goes on to the next
                        // action.
                        ContextExceptionEvent?.Invoke (this, ex);
                        }
                    }
            }

        async Task ListenForClients()
        {
            Thread.CurrentThread.Name = "Remoting/TcpServer/ListenForClients";
            try
            {
                while (!_cancelToken.IsCancellationRequested)
                {
                    TcpClient tcpClient = await tcpListener.AcceptTcpClientAsync ();
                    if (ClientConnectionStartedEvent != null && !_cancelToken.IsCancellationRequested)
                        ClientConnectionStartedEvent (null);
                    // A connection accepted after cancellation ends the loop here, and the catch
                    // below stays silent because cancellation was requested.
                    _cancelToken.Token.ThrowIfCancellationRequested();
                    // Not awaited, so accepting resumes while this connection is read on its own.
                    ClientReader(tcpClient);
                }
            }
            catch (Exception ex)
            {
                // Errors after cancellation, and ObjectDisposedException from a stopped listener,
                // are not reported.
                if (!(ex is ObjectDisposedException) && !_cancelToken.IsCancellationRequested && ContextExceptionEvent != null)
                    ContextExceptionEvent (this, ex);
            }
        }

        async Task ClientReader (TcpClient tcpClient)
        {
            var ci = tcpClient.GetStream();

            var clientInfo = new BasicClientInfo();
            clientInfo.TcpClient = tcpClient;
            clientInfo.Steam = ci;
            // If a client with this ID is already listed, the error is reported and nothing is
            // read from this connection.
            if (!_clients.TryAdd(clientInfo.ID, clientInfo))
                {
                ContextExceptionEvent?.Invoke (this, new Exception ("Could not add new client to server client dictionary"));
                return;
                }
            
            try
            {
                // Reads the directive byte and then a 32-bit payload length, the layout that
                // SendServerOutboxItem writes.
                byte[] buffer = new byte[5];

                // A result of -1 is treated as the end of the stream, which ends the loop.
                while ((await TransportHelper.ReadBytesAsync(ci, buffer, buffer.Length).ConfigureAwait(false)) != -1)
                    {
                        var directive = (TransportDirective)buffer [0];
                        int size = BitConverter.ToInt32(buffer, 1);

                        // A negative length ends the loop and the client is removed.
                        if (size < 0)
                            break;
                        // A null result means the stream ended partway through the payload.
                        var messageBytes = await ReadMessageBytesAsync(ci, size).ConfigureAwait(false);
                        if (messageBytes == null)
                    	    break;
                        FireSocketEvent (SocketEventType.Received, null, size);
                        if (directive == TransportDirective.Message)
                            {
                            // for client or server, the first message has to be Handshake directive, unless the client is resending the first message before a handshake response
                            if (clientInfo.NegotiatedAPI <= 0) // init handshake needed
                                {
                                // The frame is dropped and the client is asked to handshake, so it
                                // has to send that message again once a version is negotiated.
                                InitHandshake (clientInfo.ID);
                                continue;
                                }

                            Serializer s = _contractHelper.GetSerializer (clientInfo.NegotiatedAPI);
                            Message message = Message.Deserialize (s, messageBytes);
                            TraceMessage?.Invoke (message);
                            if (message != null)
                                {
                                RemotableService service;
                                // A message for a known contract is handed to a dispatcher thread,
                                // and the service's answer comes back through SendMessageAsync.
                                if (_services.TryGetValue (message.Contract, out service))
                                    {
                                    if (message.Error != null)
                                        {
                                        var msgResponse = Message.CreateResponse (message, message.Error); // service failure from client connection or serious protocol error
                                        SendMessageAsync (clientInfo.ID, msgResponse);
                                        }
                                    else
                                        _serviceMessageQueue.TryAdd(()=>service.OnMessageReceived(clientInfo, message));
                                    }
                                else if (message.Type != MessageType.EventUnscubscribe)
                                    {
                                    // client will detect this and throw appropriate exception and we should never get this on an unsubscribe
                                    var msgResponse = Message.CreateResponse (message, null);
                                    var ex = new ServiceNotFoundException (message);
                                    msgResponse.Error = new RemoteError (ex);
                                    SendMessageAsync (clientInfo.ID, msgResponse);
                                    }
                                // Checked after routing, so a shutdown that began meanwhile ends
                                // the read before MessageReceivedEvent is raised.
                                if (_cancelToken.IsCancellationRequested)
                                    break;
                                // Raised for every deserialized message, whether or not a service
                                // matched it.
                                MessageReceivedEvent?.Invoke (clientInfo, message);
                                }
                            }
                        else if (directive == TransportDirective.Handshake)
                            {
                            // A payload that does not deserialize is ignored, and the client stays
                            // unnegotiated.
                            var handshake = HandshakeRequest.Deserialize (messageBytes);
                            if (handshake!=null)
                                DoHandshakeResponse (clientInfo, handshake);
                            }
                    }
            }
                catch (IOException)
                {
                // client disconnected forcefully or network stream popped. 
                }
                catch (Exception ex)
                {
                if (!_cancelToken.IsCancellationRequested)
                    ContextExceptionEvent?.Invoke(this, ex);
                }
            // Reached on end of stream, a negative length, a truncated payload or any exception,
            // so each reader that got its client listed removes it.
            RemoveClient(clientInfo);

        }

        /// <summary>
        /// Returns null if the stream ends early. Up to 81920 bytes are read into one buffer;
        /// larger payloads are read in chunks, so 200000 bytes arrive as 81920, 81920 and 36160.
        /// </summary>
        private static async Task<byte[]> ReadMessageBytesAsync (NetworkStream stream, int size)
            {
            const int chunkSize = 81920;
            if (size <= chunkSize)
                {
                var bytes = new byte[size];
                if ((await TransportHelper.ReadBytesAsync(stream, bytes, size).ConfigureAwait(false)) == -1)
                    return null;
                return bytes;
                }
            // grow the buffer only as data actually arrives
            using (var ms = new MemoryStream())
                {
                var chunk = new byte[chunkSize];
                int remaining = size;
                while (remaining > 0)
                    {
                    int count = Math.Min(remaining, chunk.Length);
                    if ((await TransportHelper.ReadBytesAsync(stream, chunk, count).ConfigureAwait(false)) == -1)
                        return null;
                    ms.Write(chunk, 0, count);
                    remaining -= count;
                    }
                return ms.ToArray();
                }
            }

        void FireSocketEvent (SocketEventType type, string message, int bytes, int outboxItems = 0)
            {
            if (SocketEventOccured != null)
                SocketEventOccured (type, message, bytes, outboxItems);
            }

        void MessageOutboxSender ()
            {
            Thread.CurrentThread.Name = "Remoting/TcpServer/OutboxSender";
            try
                {
                // Blocks for items and ends once Shutdown has completed the outbox and it is
                // drained.
                foreach (var outboxItem in _outbox.GetConsumingEnumerable())
                    SendServerOutboxItem (outboxItem);
                }
            catch (OperationCanceledException)
                {
                }
            }

        void SendServerOutboxItem (ServerOutBoxItem outboxItem)
            {
            var bytes = outboxItem.Bytes ?? new byte[0]; // a handshake request from the server has no payload
            var header = new byte[5];   // Directive (1 byte) plus length (4 bytes)
            header [0] = (byte)outboxItem.Directive;
            // The length is written in machine byte order after the directive byte, and
            // BitConverter in ClientReader reads it back the same way.
            BitConverter.GetBytes (bytes.Length).CopyTo (header, 1);
            try
                {
                var stream = outboxItem.Client.Steam;
                stream.Write (header, 0, header.Length);
                stream.Write (bytes, 0, bytes.Length);
                stream.Flush ();
                FireSocketEvent (SocketEventType.Sent, null, bytes.Length, _outbox.Count);
                }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                RemoveClient (outboxItem.Client); // the client went away
                }
            }

        void RemoveAllClients ()
            {
            foreach (var client in _clients.Values.ToArray ()) // a reader may remove its client meanwhile
                RemoveClient (client);
            }

        void RemoveClient(BasicClientInfo client)
            {
            try
            {
                // Errors from a stream that is already closed are ignored.
                client.Steam.Dispose ();
            } catch
                {
                }
            BasicClientInfo dummy;
            // Only the call that actually removes the entry raises ClientDisconnectedEvent, so a
            // client dropped by both its reader and the sender is reported once.
            if (_clients.TryRemove (client.ID, out dummy))
                if (ClientDisconnectedEvent != null && !_cancelToken.IsCancellationRequested)
                ClientDisconnectedEvent (client);
            }

        /// <summary>
        /// The client's version is set only on success. The reply always goes out as a Handshake
        /// frame with the result and a copy of the singleton table, and ClientConnectedEvent
        /// follows even when negotiation failed.
        /// </summary>
        void DoHandshakeResponse (ClientInfo client, HandshakeRequest handshake)
        {
            var response = NegotiateHandshake(handshake);
            if (response.NegotiatedAPI > 0)
            {
                client.NegotiatedAPI = response.NegotiatedAPI;
                response.ClientID = client.ID;
            }
            response.ServiceSingletons = new Dictionary<string, string>( _serviceSingletons);
            if (SocketEventOccured != null)
                {
                string logMsg = "Handshake: ";
                if (response.NegotiatedAPI > 0)
                    logMsg += "Negoiated version " + response.NegotiatedAPI.ToString ();
                else
                    logMsg += response.Error;
                FireSocketEvent (SocketEventType.General, logMsg, 0);
                }
            SendMessageAsync (client.ID, response.Serialize(), TransportDirective.Handshake);
            if (ClientConnectedEvent!=null && !_cancelToken.IsCancellationRequested)
                ClientConnectedEvent (client);

        }

        void InitHandshake (int clientID)
        {
            if (SocketEventOccured != null)
                SocketEventOccured (SocketEventType.General, "Init Handshake", 0, 0);
            // A Handshake frame with no payload is the server's request for the client to start a
            // handshake.
            SendMessageAsync(clientID, (byte[])null, TransportDirective.Handshake);			
        }

        #endregion

        BasicClientInfo GetClientInfo(int clientID)
        {
            BasicClientInfo clientInfo = null;
            _clients.TryGetValue (clientID, out clientInfo);
            return clientInfo;
        }



        /// <summary>
        /// Unknown client IDs are ignored. The event reports 0 bytes because the frame is only
        /// queued here, and the sender reports the real size.
        /// </summary>
        public void SendMessageAsync(int clientID, Message message)
        {
            ClientInfo clientInfo = GetClientInfo(clientID);
            if (clientInfo != null)
                {
                Serializer s = _contractHelper.GetSerializer (clientInfo.NegotiatedAPI);
                SendMessageAsync(clientID, message.Serialize(s), TransportDirective.Message);
                FireSocketEvent (SocketEventType.SendingMessage, message.FunctionName, 0);
                }
        }

        void SendMessageAsync(int clientID, byte [] bytes, TransportDirective directive)
        {
            BasicClientInfo clientInfo = GetClientInfo(clientID);
            // After Shutdown completes the outbox, frames are dropped instead of being queued.
            if (clientInfo != null && !_outbox.IsAddingCompleted)
                    _outbox.Add (new ServerOutBoxItem(clientInfo, bytes, directive));
        }

            #region management

        public ClientInfo FirstClient
        {
            get
            {
                // Enumeration order of ConcurrentDictionary is not specified, so this is any one
                // connected client.
                return _clients.Count > 0 ? _clients.FirstOrDefault().Value : null;
            }
        }

        public int ClientCount => _clients.Count;

        public bool IsOpen => tcpListener != null;

        /// <summary>
        /// Shut down the transport and release memory
        /// </summary>
        public void Shutdown()
        {
            // Cancelling first silences disconnect events and ends the loops before the queues
            // close.
            _cancelToken.Cancel();
            
            // Completing the queues lets the sender and the dispatchers drain what is already
            // queued and then exit.
            _outbox.CompleteAdding();
            _serviceMessageQueue.CompleteAdding ();
            
            if (tcpListener != null)
                {
                tcpListener.Stop();
                tcpListener = null;
                }

            // A reader that finishes after this finds its entry already gone, so no second
            // disconnect is reported.
            RemoveAllClients();

        }
        public void Dispose () => Shutdown();

        #endregion

        #region service subsystem

        public void UnregisterRemotable (RemotableService service)
        {
            RemotableService oldService = null;
            _services.TryRemove (service.ContractID, out oldService);
        }

        public void RegisterRemotable(RemotableService service)
        {
            // TryAdd keeps the first service registered under a contract ID.
            _services.TryAdd (service.ContractID, service);
        }

        public void RegisterAsServiceSingleton(string serviceName, RemotableService service)
        {
            // The first registration of a name wins, and later ones are ignored.
            _serviceSingletons.TryAdd (serviceName, service.ContractID);
        }

        /// <summary>
        /// Only cancels the token. The accept loop ends when its pending accept completes, and the
        /// listener stays bound until Shutdown.
        /// </summary>
        public void StopListeningForClients()
        {
            _cancelToken.Cancel();
        }

		/// <summary>
		/// Returns a copy, so callers cannot change the server's table.
		/// </summary>
		public IReadOnlyDictionary<string, string> GetServiceSingletons()
		{
			return new Dictionary<string, string>(_serviceSingletons);
		}
		#endregion
    }

    /// <summary>
    /// Reads Result from any Task&lt;T&gt; when T is known only at run time.
    /// </summary>
    public static class TaskExtensions
    {
        delegate object GetResultFromTaskDelegate (Task task);
        /// <summary>
        /// Caches one Result getter per concrete task type.
        /// </summary>
        static Dictionary<Type, GetResultFromTaskDelegate> GetTaskDelegates = new Dictionary<Type, GetResultFromTaskDelegate> ();

        public static object GetResult(this Task task)
            {
            GetResultFromTaskDelegate d;
            if (GetTaskDelegates.TryGetValue (task.GetType(), out d))
                return d (task);
            // Binds PropertyInfo.GetValue as a delegate; a task with a value-type result returns
            // it boxed.
            d = (GetResultFromTaskDelegate)task.GetType().GetProperty("Result").GetValue;
            GetTaskDelegates [task.GetType ()] = d;
            return d(task);
            }
    }
}
