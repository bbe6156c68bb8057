using System;
using Newtonsoft.Json;

namespace Remoting
{
  /// <summary>
  /// An exception carried back to the caller in a response. The app's ServerExceptionFormatter, when set,
  /// adds its own JSON form, which the caller's ServerExceptionUnformatter turns back into an exception.
  /// </summary>
  public class RemoteError
  {
    [JsonConstructor]
    private RemoteError()
    {
    }

    public RemoteError(Exception ex)
    {
      ExceptionType = ex.GetType().AssemblyQualifiedName;
      ExceptionMessage = ex.Message;
      Json = RemotableBase.ServerExceptionFormatter?.Invoke(ex);
    }

    [JsonProperty]
    public string ExceptionType { get; private set; }

    [JsonProperty]
    public string ExceptionMessage { get; private set; }

    [JsonProperty]
    public string Json { get; private set; }

    /// <summary>
    /// The exception to throw at the caller: the app's own form if both sides have one, else the same
    /// exception type with the same text where that type takes a message, else an Exception.
    /// </summary>
    public Exception GetException()
    {
      if (Json != null && RemotableBase.ServerExceptionUnformatter != null)
        return RemotableBase.ServerExceptionUnformatter(Json);

      var type = ExceptionType == null ? null : Type.GetType(ExceptionType, false);

      if (type != null && typeof(Exception).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(string) }) != null)
        return (Exception)Activator.CreateInstance(type, ExceptionMessage);

      return new Exception(ExceptionMessage);
    }
  }
}
