using System;
using System.Numerics;

namespace Seldevel.Utility
{
    /// <summary>
    /// Writes bytes as text in the 94 printable ASCII characters from '!' to '~' (no space), one
    /// fixed-width big-endian number per array, so the text turns back into the same number of
    /// bytes.
    /// </summary>
    public static class SafeBase94Extensions
    {
        const int First = '!';
        const int Radix = 94;
        static readonly double BitsPerChar = Math.Log(Radix, 2);

        public static string SafeBase94(this byte[] bytes)
        {
            // BigInteger reads little-endian two's complement: reverse, and a zero byte keeps it positive.
            var littleEndian = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++)
                littleEndian[i] = bytes[bytes.Length - 1 - i];
            var number = new BigInteger(littleEndian);
            var chars = new char[(int)Math.Ceiling(bytes.Length * 8 / BitsPerChar)];
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                chars[i] = (char)(First + (int)(number % Radix));
                number /= Radix;
            }
            return new string(chars);
        }

        /// <summary>
        /// Throws FormatException on a character outside the alphabet.
        /// </summary>
        public static byte[] SafeBase94ToByteArray(this string text)
        {
            var number = BigInteger.Zero;
            foreach (char c in text)
            {
                if (c < First || c >= First + Radix)
                    throw new FormatException("'" + c + "' is not a SafeBase94 character");
                number = number * Radix + (c - First);
            }
            var bytes = new byte[(int)Math.Floor(text.Length * BitsPerChar / 8)];
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                bytes[i] = (byte)(number % 256);
                number /= 256;
            }
            if (!number.IsZero)
                throw new FormatException(text + " does not fit in " + bytes.Length + " bytes");
            return bytes;
        }
    }
}
