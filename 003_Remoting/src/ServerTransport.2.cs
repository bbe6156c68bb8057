namespace Remoting
    {
    public interface IServerTransport : System.IDisposable
        {
        event System.Action<Message> TraceMessage; // triggers for every message received (may be on server or unpredictable thread)

        event ClientMessageReceivedHandler MessageReceivedEvent; // if there are callbacks on this message, they will be "fire and forget"
        event System.EventHandler<System.Exception> ContextExceptionEvent; // an exception occurred on the async server connection context
        event SocketEventHandler SocketEventOccured; // for logging and stats to UI

        event ClientChangedHandler ClientDisconnectedEvent, ClientConnectedEvent, ClientConnectionStartedEvent; // fire and forget asynchronous events
        void SendMessageAsync(int clientID, Message message); // fire and forget asynchronous method

        void RegisterRemotable(RemotableService service); // server only
        void UnregisterRemotable(RemotableService service); // server only
        void RegisterAsServiceSingleton (string serviceName, RemotableService service);
        void Shutdown();
        void StopListeningForClients();
        }


    public delegate void ClientChangedHandler(ClientInfo client);
    public delegate void ClientMessageReceivedHandler(ClientInfo info, Message message);

    public enum ConstructType {Unknown, Client, Server, All}
    }
