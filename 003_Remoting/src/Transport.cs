using System;

namespace Remoting
{
    public interface IClientTransport : IDisposable
    {
        event Action<Message> TraceMessage; // XAML or unpredictable threads

        event MessageReceivedHandler MessageReceivedEvent;  // guaranteed to be a different thread (not the send/receive thread) so the client can sent more messages (or preprocess them on the send/receive thread)
        event EventHandler<Exception> ContextExceptionEvent;    // best not to wait on this in client code since it may trigger in the send/receive code (if there is an error)
        event ConnectionChangedHandler ConnectionChangedEvent;
        void SendMessageAsync (Message message);    // this is always a fire and forget async call, so no SendMessage is needed
        bool IsConnected { get; }

        string GetAddress ();   // for logging and connection reporting
        void Disconnect ();

        void RegisterRemotable(Remotable service);
        void UnregisterRemotable(Remotable service);
        void DispatchAction (Action action);
        string GetSingletonServiceIDByName (string name);
    }   

    public delegate void ConnectionChangedHandler (IClientTransport transport, ConnectionState state);
    public enum ConnectionState { Connected, GracefullyDisconnected, ForcefullyDisconnected }
    public delegate void MessageReceivedHandler (Message message);
}
