using System.Threading;

namespace Remoting
{
  /// <summary>
  /// One remoting message: a call, an event, a subscription or the response to a call.
  /// </summary>
  public class Message
  {
    private static int _lastMessageID;

    public Message(MessageType type, string contract, string functionName, params object[] args)
    {
      MessageID = Interlocked.Increment(ref _lastMessageID);
      Type = type;
      Contract = contract;
      FunctionName = functionName;
      Args = args;
    }

    /// <summary>
    /// Pairs a response with its call; unique within the process that sends the call.
    /// </summary>
    public int MessageID { get; internal set; }

    public MessageType Type { get; set; }

    /// <summary>
    /// ContractID of the service or remotable the message is for.
    /// </summary>
    public string Contract { get; set; }

    public string FunctionName { get; }

    public object[] Args { get; private set; }

    public RemoteError Error { get; set; }

    /// <summary>
    /// The response to request; a RemoteError result becomes the response's Error.
    /// </summary>
    public static Message CreateResponse(Message request, object result)
    {
      var response = new Message(MessageType.Response, request.Contract, request.FunctionName);
      response.MessageID = request.MessageID;

      if (result is RemoteError)
        response.Error = (RemoteError)result;
      else
        response.Args = new object[] { result };

      return response;
    }

    public object GetSingleResult()
    {
      return Args != null && Args.Length > 0 ? Args[0] : null;
    }

    /// <summary>
    /// One line for trace logs: kind, message ID, contract and function.
    /// </summary>
    public string GetTraceDescription()
    {
      return Type + " #" + MessageID + " " + Contract + "." + FunctionName + (Error != null ? " error: " + Error.ExceptionMessage : "");
    }

    public byte[] Serialize(Serializer serializer)
    {
      return serializer.Serialize(this);
    }

    public static Message Deserialize(Serializer serializer, byte[] bytes)
    {
      return serializer.Deserialize(bytes);
    }
  }
}
