using System;

namespace Remoting
{
  /// <summary>
  /// Marks a method that the serializer calls on an object before it is serialized.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class BeforeSerialize : Attribute
  {
  }
}
