using System;

namespace Remoting
{
  /// <summary>
  /// A contract type with the version its Contract attribute gives.
  /// </summary>
  public class InterfaceVersion
  {
    public InterfaceVersion(Type type, int version)
    {
      Type = type;
      Version = version;
    }

    public Type Type { get; }

    public int Version { get; }
  }
}
