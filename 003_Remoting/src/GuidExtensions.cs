using System;
using System.Numerics;
using System.Text;

namespace Remoting
{
  public static class GuidExtensions
  {
    private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    /// <summary>
    /// The Guid's 128 bits written in base 62 (digits, upper and lower case letters).
    /// </summary>
    public static string ToBase62(this Guid guid)
    {
      var bytes = guid.ToByteArray();
      Array.Resize(ref bytes, bytes.Length + 1); // trailing zero byte keeps the little-endian value positive
      var value = new BigInteger(bytes);
      var text = new StringBuilder();

      do
      {
        text.Insert(0, Digits[(int)(value % 62)]);
        value /= 62;
      }
      while (value > 0);

      return text.ToString();
    }
  }
}
