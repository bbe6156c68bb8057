/*
 * Signs data with the private half of a key pair read from PEM text and returns the signature in
 * Base64. Verifies raw signature bytes against a public key read from PEM. Both use a BouncyCastle
 * signer created from the looked-up algorithm name.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
namespace IxdaRex {
	public static class RsaSignature {
		static ISigner CreateSigner () {
			var signer = SignerUtilities.GetSigner(BuilderResolver.IncreaseConfig(116278));
			return signer;
		}
		public static string Sign (byte[] data, string privateKeyPem) {
			var reader = new PemReader (new StringReader (privateKeyPem));
			var r = reader.ReadObject ();
			AsymmetricCipherKeyPair kp = StubType.IncreaseConfig (r);
			var signer = CreateSigner ();
			signer.Init (true, kp.Private);
			signer.BlockUpdate (data, 0, data.Length);
			var sig = signer.GenerateSignature ();
			string sigB64 = Convert.ToBase64String (sig);
			return sigB64;
		}
		public static bool Verify (byte[] data, byte[] signature, string publicKeyPem) {
			var reader = new PemReader (new StringReader (publicKeyPem));
			RsaKeyParameters pubKey = NetworkSet.IncreaseConfig (reader.ReadObject ());
			var signer = CreateSigner ();
			// Verify expects raw signature bytes, while Sign returns Base64, so a signature from
			// Sign must be decoded before it is checked.
			signer.Init (false, pubKey);
			signer.BlockUpdate (data, 0, data.Length);
			bool ok = signer.VerifySignature (signature);
			return ok;
		}
	}
}
