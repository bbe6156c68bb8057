using System;

namespace Remoting
{
  /// <summary>
  /// Marks a contract property that travels over the wire; unmarked properties stay behind.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class Member : Attribute
  {
    public Member(int number)
    {
      Number = number;
    }

    public int Number { get; }
  }
}
