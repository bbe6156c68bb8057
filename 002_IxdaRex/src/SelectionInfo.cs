/*
 * Derives a short identifier from a string by hashing, and encrypts or decrypts bytes and files
 * with AES using a key built from a caller password. Every cipher overload funnels into
 * ProcessNetwork and differs only in the encrypt flag. The file overloads read the whole input
 * file into memory first.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace IxdaRex
{
    public static partial class SelectionInfo
	{
		private static Func<char, bool> letterOrDigit;
		private static int derivationIterations = 2;
		private static int keySize = 256;
		private static string passphrase = "p+p!26!4!2^3!1";
		private static string saltText = "2$10!512^13";
		private static string vectorText = "0xf1000_1";

		public static string IncreaseConfig(string a)
		{
            var sha256 = new SHA256CryptoServiceProvider();
			// Hashes the input twice with SHA-256 and Base64-encodes the 32 bytes. Removing '+',
			// '/' and '=' and lowercasing leaves letters and digits, of which the first 10 are
			// kept.
			string value = Convert.ToBase64String(
			sha256.ComputeHash(
			sha256.ComputeHash(
				Encoding.UTF8.GetBytes(a)
			)));

			if (letterOrDigit == null)
			{
				letterOrDigit = c => char.IsLetterOrDigit(c);
			}

			string result = new String(value.Where(letterOrDigit).ToArray())
				.ToLowerInvariant()
				.Substring(0, 10);

			return result;
		}

		public static byte[] IncreaseConfig (string a, string b)
		{
			// Decrypts the file at a with password b and returns the plain bytes without writing
			// anything.
			var source = File.ReadAllBytes(a);
			return RebuildControl(source, b);
		}

		public static void IncreaseConfig (string a, string b, string c)
		{
			// Encrypts the file at a with password c and writes the result to b, replacing any
			// existing file.
			var source = File.ReadAllBytes(a);
			var data = IncreaseConfig(source, c);
			File.WriteAllBytes(b, data);
		}

		public static byte[] IncreaseConfig(byte[] a, string b)
		{
			return IncreaseConfig<AesCryptoServiceProvider>(a, b);
		}

		public static byte[] RebuildControl(byte[] a, string b)
		{
			return RebuildControl<AesCryptoServiceProvider>(a, b);
		}

		static byte[] IncreaseConfig<T>(byte[] a, string b) where T : SymmetricAlgorithm, new()
		{
			return ProcessNetwork<T>(a, b, true);
		}

		static byte[] RebuildControl<T>(byte[] a, string b) where T : SymmetricAlgorithm, new()
		{
			return ProcessNetwork<T>(a, b, false);
		}

		/// <summary>
		/// CBC with PKCS7 padding; the key comes from b plus the passphrase and the IV from
		/// vectorText, both derived with saltText, so only the same b reads the data back.
		/// </summary>
		static byte[] ProcessNetwork<T>(byte[] a, string b, bool encrypt) where T : SymmetricAlgorithm, new()
		{
			var salt = Encoding.ASCII.GetBytes(saltText);
			using (var cipher = new T())
			using (var key = new Rfc2898DeriveBytes(b + passphrase, salt, derivationIterations))
			using (var vector = new Rfc2898DeriveBytes(vectorText, salt, derivationIterations))
			{
				cipher.Mode = CipherMode.CBC;
				cipher.Padding = PaddingMode.PKCS7;
				// keySize / 8 gives a 32-byte key, so AES runs with a 256-bit key; the IV length
				// follows the block size, 16 bytes for AES.
				var keyBytes = key.GetBytes(keySize / 8);
				var vectorBytes = vector.GetBytes(cipher.BlockSize / 8);
				// The whole buffer goes through TransformFinalBlock at once. Decrypting with a
				// different b typically fails the padding check with a CryptographicException.
				using (var transform = encrypt ? cipher.CreateEncryptor(keyBytes, vectorBytes) : cipher.CreateDecryptor(keyBytes, vectorBytes))
					return transform.TransformFinalBlock(a, 0, a.Length);
			}
		}
	}
}
