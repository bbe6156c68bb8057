/*
 * Server-side base for services that clients reach through an IServerTransport. The transport
 * hands incoming messages to OnMessageReceived, which runs requested methods by name through
 * reflection and answers each call, records event subscriptions for each client, and completes
 * pending requests when their responses arrive. In the other direction, FireEvent sends raised
 * events to subscribed clients, and DoRemoteFunctionAsync calls a function on one client and
 * returns a task source that its Response completes. A client's subscriptions are dropped when the
 * transport reports that the client disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Remoting
    {
    /// <summary>
    /// Class for implementing services on the server side.
    /// </summary>
	public class RemotableService : RemotableBase
        {
        private IServerTransport _transport;
        /// <summary>
        /// Client of the most recent function call on this service; it is set just before the
        /// method runs.
        /// </summary>
        ClientInfo _lastInvoker;
        /// <summary>
        /// Maps each event name to the clients subscribed to it; an entry is created on the first
        /// subscription.
        /// </summary>
        ConcurrentDictionary<string, ClientSubscriptions> _eventSubscriptions = new ConcurrentDictionary<string, ClientSubscriptions>();

        /// <param name="transport">Transport to use.  Can be null if testing eg serialization, and never sending messages remotely</param>
        /// <param name="serviceContractTypeName">The name of the service.  This is what will be used to contact the service on the client side</param>
        /// <param name="isSingletonService">If true, the service is also registered as a singleton under its contract type name</param>
		public RemotableService (IServerTransport transport, string serviceContractTypeName, bool isSingletonService = false) 
            {
            // Appends a new GUID in base 62 to the name, so two instances of the same service get
            // distinct contract IDs.
            ContractID = string.Format("{0}-{1}", serviceContractTypeName, Guid.NewGuid().ToBase62());
            _transport = transport;
            if (transport != null)
                {
                if (isSingletonService)
                    transport.RegisterAsServiceSingleton(serviceContractTypeName, this); // this must be called before next line, to match order of registration on client
                // After registration the transport routes messages whose Contract equals
                // ContractID to this instance.
                transport.RegisterRemotable(this);
                _transport.ClientDisconnectedEvent += OnClientDisconnect;
                // Wires every interface event to FireEvent, so raising the event locally sends it
                // to the subscribed clients.
                InjectEventHandlers(FireEvent);
                }
            }

        public IServerTransport Transport { get { return _transport; } }

        protected TaskCompletionSource<T> DoRemoteFunctionAsync<T> (int clientID, string functionName, params object[] args)
            {
            var message  = new Message(MessageType.InvokeFunction, ContractID, functionName, args);
            message.Contract = ContractID;
            // The wait is registered before sending so that a quick response finds it. If the
            // message ID is already taken, the task is cancelled and nothing is sent.
            var waitable = new WaitableMessage<T> (message.MessageID);
            if (_waitableMessages?.TryAdd (message.MessageID, waitable) != true)
                {
                waitable.SetCancelled();
                return waitable.TaskCompletionSource;
                }
            // Fire and forget: the task source completes when a Response with this message ID
            // arrives, or it is cancelled by Dispose.
            _transport.SendMessageAsync (clientID, message);

            return waitable.TaskCompletionSource;
            }

        protected void FireEvent (string eventName, params object[] args)
            {
            ClientSubscriptions subs;
            if (_eventSubscriptions.TryGetValue (eventName, out subs))
                {
                // The subscription list chooses the recipients from the event arguments. One
                // message object goes to each recipient, and the transport serializes it for each
                // client's negotiated version.
                var clientIDs = subs.GetInvokeList (args);
                var message  = new Message(MessageType.InvokeEvent, ContractID, eventName, args);
                message.Contract = ContractID;
                message.Type = MessageType.InvokeEvent;
                foreach (var clientID in clientIDs)
                    _transport.SendMessageAsync (clientID.ClientID, message);
                }
            }

        void OnClientDisconnect (ClientInfo client)
            {
            // Copies the keys first so that events can be added or removed while the loop runs.
            var keys = _eventSubscriptions.Keys.ToArray();
            foreach (var key in keys)
                {
                ClientSubscriptions clientSubscriptions;
                if (_eventSubscriptions.TryGetValue (key, out clientSubscriptions))
                    clientSubscriptions.Remove (client.ID);
                }
            }

        #region server (not remotable client) methods

        public ClientInfo LastInvoker { get { return _lastInvoker; } }

        /// <summary>
        /// Returns 0 until a client has called a function.
        /// </summary>
        public int LastInvokerID { get { return _lastInvoker != null ? _lastInvoker.ID : 0; } }

        
        public void OnMessageReceived (ClientInfo client, Message message) // called only by transport
            {
            if (message.Type == MessageType.InvokeFunction && !string.IsNullOrEmpty (message.FunctionName))
                {
                object returnValue = null;
                var thisType = GetType();
                try
                    {
                    // Finds only public methods by name. An overloaded name makes GetMethod throw
                    // AmbiguousMatchException, which is returned to the caller as a RemoteError,
                    // as a missing method is.
                    var method = thisType.GetTypeInfo().GetMethod (message.FunctionName);
                    if (method != null)
                        {
                        _lastInvoker = client;
                        // Task<T> is a subclass of Task, so its result is read through GetResult
                        // after waiting. A plain Task fails IsSubclassOf and is handled by the
                        // next branch with a null result.
                        if (method.ReturnType.GetTypeInfo().IsSubclassOf (typeof (Task)))
                            {
                            var returnObj = method.Invoke (this, message.Args);
                            var task = (Task) returnObj;
                            task.Wait();
                            returnValue = task.GetResult();
                            }
                        else if (method.ReturnType == typeof (Task))
                            {
                            var returnObj = method.Invoke (this, message.Args);
                            var task = (Task)returnObj;
                            task.Wait ();
                            }
                        else
                            returnValue = method.Invoke (this, message.Args);
                        }
                    else
                        {
                        throw new Exception ("Method [" + message.FunctionName + "]: could not be found.");
                        }
                    }
                catch (Exception ex)
                    {
                    // Wait wraps failures in AggregateException, so the caller receives its first
                    // inner exception.
                    if (ex is AggregateException)
                        ex = (ex as AggregateException).InnerException;
                    returnValue = new RemoteError (ex);
                    }
                // Every call gets a response: the return value, null for void or plain Task
                // methods, or a RemoteError.
                Message returnMessage = Message.CreateResponse (message, returnValue);
                _transport.SendMessageAsync (client.ID, returnMessage);
                }

            else if (message.Type == MessageType.InvokeEvent)
                _eventHandlers.Invoke (message.FunctionName, message.Args);
            
            else if (message.Type == MessageType.Response)
                {
                WaitableMessageBase m = null;
                // TryRemove completes each waiting request at most once, and a response with an
                // unknown ID is ignored.
                if (_waitableMessages?.TryRemove (message.MessageID, out m) == true)
                    m.SetResult (message.GetSingleResult());
                }
            else if (message.Type == MessageType.EventSubscribe)
                SubscribeClient (message.FunctionName, client.ID);

            else if (message.Type == MessageType.EventUnscubscribe)
                UnsubscribeEvent (message.FunctionName, client.ID);
            }

        private void UnsubscribeEvent (string eventName, int clientID)
            {
            ClientSubscriptions clientSubscriptions;
            if (_eventSubscriptions.TryGetValue (eventName, out clientSubscriptions))
                clientSubscriptions.Remove (clientID);

            }

        protected void SubscribeClient (string eventName, int clientID)
            {
            var subscriptions = _eventSubscriptions.GetOrAdd (eventName, new Func<string,ClientSubscriptions> ((s) => new ClientSubscriptions (eventName)));
            if (subscriptions == null)
                throw new Exception (string.Format ("null subscriptions for {0}, {1}", eventName, clientID));
            subscriptions?.Add (clientID);
            }

    #endregion

    public override void Dispose ()
            {
            if (IsDisposed)
                return;
            // Unregistering first stops the transport from routing new messages here before the
            // pending waits are cancelled.
            _transport?.UnregisterRemotable (this);
            base.Dispose ();
            }
        }
	}
