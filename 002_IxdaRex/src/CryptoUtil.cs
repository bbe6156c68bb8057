/*
 * Static byte and text helpers: reading a UTF-8 string from unmanaged memory, SHA-256 digests as
 * hex, short hex or a Guid, repeating-key XOR, a five-bit encoding over a fixed alphabet, alphabet
 * rotation, chained add and subtract, and a nine-byte checksum. A single lazily created SHA-256
 * instance serves all the hashing methods. The alphabet read at type load feeds the encode, decode
 * and shift helpers.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq;
namespace IxdaRex {
	public static class CryptoUtil {
		/// <summary>
		/// Built on the first read of Sha256Provider and then reused by every hashing call.
		/// </summary>
		static Lazy<HashAlgorithm> sha256 = new Lazy<HashAlgorithm> (CreateSha256);
		static readonly byte[] alphabet = Encoding.ASCII.GetBytes (BuilderResolver.IncreaseConfig(116213));
		/// <summary>
		/// A negative length means scan for the first zero byte and convert the bytes before it. A
		/// null pointer, a zero length or an immediate terminator gives an empty string.
		/// </summary>
		public static string PtrToUtf8String (IntPtr ptr, int length = -1) {
			if (ptr == IntPtr.Zero)
				return string.Empty;
			if (length == 0)
				return string.Empty;
			if (length < 0) {
				for (length = 0; Marshal.ReadByte (ptr, length) != 0; length++) {
				}
				if (length == 0)
					return string.Empty;
			}
			var buffer = new byte[length];
			Marshal.Copy (ptr, buffer, 0, length);
			return Encoding.UTF8.GetString (buffer, 0, length);
		}
		static HashAlgorithm Sha256Provider => sha256.Value;
		public static string ShortHash (string text) {
			var managedSha256 = Sha256Provider;
			var encoding = Encoding.UTF8;
			var dataEnc = encoding.GetBytes (text);
			var hash = managedSha256.ComputeHash (dataEnc);
			// Keeps the first half of the 32-byte digest, so the result is 16 bytes, or 32 hex
			// characters.
			var shorthash = hash.Take(hash.Length / 2).ToArray();
			string hex = BitConverter.ToString (shorthash);
			// BitConverter.ToString puts a separator between bytes, and the looked-up string is
			// removed from its output before lowercasing.
			string separator = BuilderResolver.IncreaseConfig(3805);
			string joined = hex.Replace (separator, string.Empty);
			return joined.ToLowerInvariant ();
		}
		public static string Sha256Hex (string text) {
			var bytes = Sha256Provider.ComputeHash (Encoding.UTF8.GetBytes (text));
			return BitConverter.ToString (bytes).Replace(BuilderResolver.IncreaseConfig(3805), string.Empty).ToLowerInvariant ();
		}
		public static Guid HashToGuid (string text) {
			var bytes = Sha256Provider.ComputeHash (Encoding.UTF8.GetBytes (text));
			// The first 16 of the 32 digest bytes fill the Guid, so equal text always maps to the
			// same Guid.
			var guid = new Guid (bytes.Take (16).ToArray ());
			return guid;
		}
		public static byte[] Xor (byte[] data, string key) {
			return Xor (data, Encoding.ASCII.GetBytes (key));
		}
		/// <summary>
		/// The key repeats cyclically: byte i is XORed with key[i % key.Length], so the key must
		/// not be empty. Applying it twice with the same key restores the data.
		/// </summary>
		public static byte[] Xor (byte[] data, byte[] key) {
			var result = new byte[data.Length];
			for (var i = 0; i < data.Length; i++) {
				result[i] = (byte)(data[i] ^ key[i % key.Length]);
			}
			return result;
		}
		/// <summary>
		/// Each input byte's alphabet index gives five bits, lowest first, and the bit stream is
		/// regrouped into bytes of eight, also lowest first. Trailing bits that do not fill a byte
		/// are dropped, so 8 characters give 40 bits and 5 bytes. A byte missing from the alphabet
		/// has index -1, which sets all five bits.
		/// </summary>
		public static byte[] DecodeBase32 (byte[] encoded) {
			var bits = new System.Collections.Generic.List<bool >();
			for (var i = 0; i < encoded.Length; i++) {
				var value = Array.IndexOf(alphabet, encoded[i]);
				for (var bit = 0; bit < 5; bit++) {
					bits.Add ((1 << bit & value) > 0);
				}
			}
			var result = new byte[bits.Count / 8];
			for (var start = 0; start < bits.Count; start += 8) {
				var value = 0;
				for (var bit = 0; bit < 8; bit++) {
					if (bits.Count > start + bit) {
						if (bits[start + bit]) {
							value += 1 << bit;
						}
					}
				}
				if (result.Length > start / 8) {
					result[start / 8] = (byte)value;
				}
			}
			return result;
		}
		/// <summary>
		/// Uses the bit order DecodeBase32 reads: data bits go lowest first, five per alphabet
		/// index, and a last partial group is padded with zero bits. Example: 2 bytes are 16 bits,
		/// giving 4 characters; decoding those gives 20 bits, which yield 2 bytes again.
		/// </summary>
		public static byte[] EncodeBase32 (byte[] data) {
			var bits = new System.Collections.Generic.List<bool >();
			for (var i = 0; i < data.Length; i++) {
				for (var bit = 0; bit < 8; bit++) {
					bits.Add ((1 << bit & data[i]) > 0);
				}
			}
			var result = new System.Collections.Generic.List<byte>();
			for (var group = 0; group * 5 < bits.Count; group++) {
				var value = 0;
				for (var bit = 0; bit < 5; bit++) {
					if (bits.Count > group * 5 + bit) {
						if (bits[group * 5 + bit]) {
							value += 1 << bit;
						}
					}
				}
				result.Add (alphabet[value]);
			}
			return result.ToArray ();
		}
		/// <summary>
		/// Moves each byte's alphabet position by shift times its one-based position, wrapping
		/// around the alphabet. With shift 1, the first byte moves one place and the second moves
		/// two. Bytes not in the alphabet count as index 0.
		/// </summary>
		public static byte[] ShiftAlphabet (byte[] data, int shift) {
			var result = new byte[data.Length];
			for (var i = 0; i < data.Length; i++) {
				var index = Array.IndexOf(alphabet, data[i]);
				if (index == -1)
					index = 0;
				index += shift * (i + 1);
				index = index % alphabet.Length;
				// C# % keeps the dividend's sign, so a negative shift can leave a negative
				// remainder, which is moved back into range here.
				if (index < 0)
					index = alphabet.Length + index;
				result[i] = alphabet[index];
			}
			return result;
		}
		/// <summary>
		/// Each output byte is the input plus the previous output, or plus the seed for the first
		/// byte, modulo 256. Example: seed 1 and {2,3} give {3,6}. ChainSubtract with the same seed
		/// subtracts the previous input byte, turning {3,6} back into {2,3}.
		/// </summary>
		public static byte[] ChainAdd (byte seed, byte[] data) {
			var result = new byte[data.Length];
			System.Array.Copy (data, result, data.Length);
			for (var i = 0; i < data.Length; i++) {
				result[i] = (byte)((result[i] + seed) % 256);
				seed = result[i];
			}
			return result;
		}
		public static byte[] ChainSubtract (byte seed, byte[] data) {
			var result = new byte[data.Length];
			for (var i = 0; i < data.Length; i++) {
				var old = data[i];
				result[i] = (byte)((data[i] + 256 - seed) % 256);
				seed = old;
			}
			return result;
		}
		public static byte[] Reverse (byte[] data) {
			return Enumerable.Reverse (data).ToArray ();
		}
		/// <summary>
		/// XORs the first nine bytes, each mixed as (byte + 3*i) % 255. Data needs at least nine
		/// bytes, and later bytes are ignored.
		/// </summary>
		public static byte Checksum (byte[] data) {
			var checksum = 0;
			var checksumInc = 0;
			for (var i = 0; i < 9; i++) {
				var b = data[i];
				var mix = (byte)((b + checksumInc * 3) % 255);
				checksum ^= mix;
				checksumInc++;
			}
			return (byte)checksum;
		}

		static HashAlgorithm CreateSha256 () {
			return new SHA256CryptoServiceProvider ();
		}
	}
}
