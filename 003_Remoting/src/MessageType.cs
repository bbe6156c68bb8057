/*
 * Kinds of remoting message; services and transports choose how to handle a message by this value.
 */
namespace Remoting
{
    public enum MessageType
    {
        InvokeFunction,
        EventSubscribe,
        EventUnscubscribe,
        InvokeEvent,
        Response,
        ServerNotification,
    }
}
