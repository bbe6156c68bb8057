using System;

namespace Remoting
{
  /// <summary>
  /// Marks a method that the serializer calls on an object after it is deserialized.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class AfterDeserialize : Attribute
  {
  }
}
