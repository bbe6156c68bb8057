/*
 * Delegate types shared by the remoting code for deserializing bytes, forwarding raised events,
 * and converting exceptions to and from JSON.
 */
using System;

namespace Remoting
    {
    #region global delegates

    public delegate object DeserializeFunc (Type type, byte[] bytes);
    public delegate void EventCallbackHandler (string eventName, object[] args);
    public delegate string FormatExceptionToJSON (Exception Ex);
    public delegate Exception FormatJsonToException (string json);

	#endregion
}
