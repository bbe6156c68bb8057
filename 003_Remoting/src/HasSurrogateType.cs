using System;

namespace Remoting
{
  /// <summary>
  /// Marks a class that travels over the wire as its surrogate type, converted by the surrogate's implicit operator.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class HasSurrogateType : Attribute
  {
    public HasSurrogateType(Type surrogateType)
    {
      SurrogateType = surrogateType;
    }

    public Type SurrogateType { get; }
  }
}
