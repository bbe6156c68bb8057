using System;

namespace Remoting
{
  /// <summary>
  /// Marks a type whose values travel over the wire under its contract name and version.
  /// </summary>
  [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum)]
  public class Contract : Attribute
  {
    public Contract(int version)
    {
      Version = version;
    }

    public int Version { get; }
  }
}
