using System;
using System.Collections.Generic;

namespace Remoting
{
  /// <summary>
  /// The contract types of one API version and the serializer that handles them.
  /// </summary>
  public class VersionInfo
  {
    public int Version { get; set; }

    public List<Type> Types { get; } = new List<Type>();

    public Serializer Serializer { get; set; }
  }
}
