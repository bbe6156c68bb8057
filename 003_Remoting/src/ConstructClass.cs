using System;

namespace Remoting
{
  /// <summary>
  /// Marks the class that is constructed for the contract interfaces it implements, on the side given by ConstructType.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ConstructClass : Attribute
  {
    public ConstructClass(ConstructType constructType)
    {
      ConstructType = constructType;
    }

    public ConstructType ConstructType { get; }
  }
}
