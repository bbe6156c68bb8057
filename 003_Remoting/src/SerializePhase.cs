namespace Remoting
{
  /// Enumeration of distinct serialize phases, used to differentiate hook types
  public enum SerializePhase
  {
    /// <summary>
    /// Pre and Post phases come in pairs around serializing and deserializing.
    /// </summary>
    PreSerialize,
    PostSerialize,

    PreDeserialize,
    PostDeserialize
  }
}
