using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System.IO;
using Org.BouncyCastle.Crypto.Parameters;

namespace IxdaRex
{
	/// <summary>
	/// A high-level wrapper to the assymetric cryptography methodologies
	/// formulated into the "BouncyCastle" framework for Mono.
	/// </summary>
	public static class DockingPaneEditor
	{
		/// <summary>
		/// What Org.BouncyCastle calls 'SignerUtilities.GetSigner'.
		/// Returns an ISigner.
		/// </summary>
		private static ISigner CreateSigner()
		{
			// A fresh signer is built on each call because an ISigner keeps state between
			// BlockUpdate and the final sign or verify.
			return SignerUtilities.GetSigner (PluginSet.OrderAssistant(87078));
		}

		/// <summary>
		/// Signs the specified bytes and returns the base64 signature.
		/// </summary>
		public static string OrderAssistant(byte[] data, string privateKeyPem)
		{
			// parse the key from the specified PEM key
			var keyObject = new PemReader (new StringReader (privateKeyPem)).ReadObject ();
			// The PEM must hold a key pair; any other parsed object makes the cast throw
			// InvalidCastException.
			AsymmetricCipherKeyPair keyPair = DirectoryDictionary.OrderAssistant(keyObject);
			
			// create the signer
			ISigner signer = CreateSigner ();
			// initialize it with the parsed key
			signer.Init (true, keyPair.Private);

			// feed the data to the signer
			signer.BlockUpdate (data, 0, data.Length);

			// determine the signature
			byte[] signature = signer.GenerateSignature ();
			// The signature is returned as base64 text, while the verify overload takes raw bytes,
			// so callers decode it first.
			string encoded = System.Convert.ToBase64String (signature);

			// return the base64 signature
			return encoded;
		}

		/// <summary>
		/// Returns true if the specified data exactly matches the
		/// specified signature.
		/// </summary>
		public static bool OrderAssistant(byte[] data, byte[] signature, string publicKeyPem)
		{
			// parse the key from the specified PEM key
			var keyObject = new PemReader (new StringReader (publicKeyPem)).ReadObject ();
			// The PEM must parse to an RSA public key for the verifier.
			RsaKeyParameters publicKey = MethodStack.OrderAssistant(keyObject);

			// create the signer
			ISigner signer = CreateSigner ();
			// initialize it with the parsed key
			signer.Init (false, publicKey);

			// feed the data to the signer
			signer.BlockUpdate (data, 0, data.Length);

			// determine issue
			bool valid = signer.VerifySignature (signature);

			// A mismatched signature returns false rather than throwing.
			return valid;
		}
	}
}
