using System;
using System.Security.Cryptography;
using System.Linq;
using System.IO;
using System.Text;

namespace IxdaRex
{
	/// <summary>
	/// AES encryption service.
	/// </summary>
	public static partial class PathLayout
	{
		#region Constants
		/// <summary>
		/// Key size in bits; 256 bits is a 32-byte AES key.
		/// </summary>
		private static int iterationCount = 2;

		private static int keySize = 256;

		private static string firstSetting = PluginSet.OrderAssistant(86396);

		private static string secondSetting = PluginSet.OrderAssistant(86405);

		private static string thirdSetting = PluginSet.OrderAssistant(86438);
		#endregion
		#region Functions
		/// <summary>
		/// Creates a shortened key name from a salted password.
		/// </summary>
		public static string OrderAssistant(string password)
		{
			byte[] doubleHash;
			// The same hasher runs twice; the second pass hashes the raw bytes of the first
			// digest, not its text.
			HashAlgorithm hasher = MemoryInvoker.OrderAssistant();

			// create a hash of the password
			byte[] firstHash = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));

			// compute the hash of the hash further muddying the resulting output
			doubleHash = hasher.ComputeHash(firstHash);

			// convert to a base64 string
			string encoded;
			encoded = System.Convert.ToBase64String(doubleHash);

			// Dropping non-alphanumerics removes base64 '+', '/' and '=' padding, and lowercasing
			// makes the name case-insensitive. The Substring below throws
			// ArgumentOutOfRangeException if fewer than ten characters survive the filter.
			encoded = new string(encoded.Where(c => Char.IsLetterOrDigit (c)).ToArray ()).ToLowerInvariant();

			// get first ten characters of result
			string keyName = encoded.Substring (0, 10);

			return keyName;
		}

		/// <summary>
		/// Decrypts the contents of a file.
		/// </summary>
		public static byte[] OrderAssistant(string path, string password)
		{
			// get the contents of the file
			byte[] contents = System.IO.File.ReadAllBytes(path);

			// decrypt the contents
			return ProcessNetwork(contents, password);
		}

		/// <summary>
		/// Encrypts the contents of a file.
		/// </summary>
		public static void OrderAssistant(string sourcePath, string destinationPath, string password)
		{
			// get the contents of the file
			byte[] contents = System.IO.File.ReadAllBytes(sourcePath);

			// encrypt the file in memory
			byte[] encrypted = OrderAssistant(contents, password);

			// write the encrypted file as its destination
			System.IO.File.WriteAllBytes(destinationPath, encrypted);
		}

		/// <summary>
		/// Encrypts a memory stream.
		/// </summary>
		public static byte[] OrderAssistant(byte[] data, string password)
		{
			// Both directions use SolutionResolver as the algorithm type, so encryption and
			// decryption go through the same AES-backed algorithm.
			return OrderAssistant<SolutionResolver>(data, password);
		}

		/// <summary>
		/// Decrypts a memory stream.
		/// </summary>
		public static byte[] ProcessNetwork(byte[] data, string password)
		{
			// Must use the same algorithm type as the encrypt overload, or data written there
			// cannot be read back.
			return ProcessNetwork<SolutionResolver>(data, password);
		}
		#endregion
		#region Helpers
		/// <summary>
		/// Simple symmetric algorithm resolver.
		/// </summary>
		private sealed class SolutionResolver : SymmetricAlgorithm
		{
			/// <summary>
			/// The Advanced Encryption Standard encryptor.
			/// </summary>
			private Aes aes = Aes.Create ();

			/// <summary>
			/// Initializes a new instance of the
			/// <see cref="IxdaRex.PathLayout.SolutionResolver"/> class.
			/// </summary>
			public SolutionResolver () {}

			/// <summary>
			/// Creates the decryptor.
			/// Returns an ICryptoTransform.
			/// </summary>
			/// <param name="rgbKey">byte[] RgbKey.</param>
			/// <param name="rgbIV">byte[] RgbIV.</param>
			public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
			{
				// AES rejects keys that are not 16, 24 or 32 bytes long and IVs that are not 16
				// bytes long.
				return aes.CreateDecryptor(rgbKey, rgbIV);
			}

			/// <summary>
			/// Creates the encryptor.
			/// Returns an ICryptoTransform.
			/// </summary>
			/// <param name="rgbKey">byte[] RgbKey.</param>
			/// <param name="rgbIV">byte[] RgbIV.</param>
			public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
			{
				// Uses the same wrapped Aes instance as the decryptor.
				return aes.CreateEncryptor(rgbKey, rgbIV);
			}

			/// <summary>
			/// Generates the IV configuration.
			/// </summary>
			public override void GenerateIV()
			{
				// The generated IV is stored on the wrapped Aes instance.
				aes.GenerateIV();
			}

			/// <summary>
			/// Generates the key collection.
			/// </summary>
			public override void GenerateKey()
			{
				// The generated key is stored on the wrapped Aes instance.
				aes.GenerateKey();
			}
		}
		#endregion
	}
}
