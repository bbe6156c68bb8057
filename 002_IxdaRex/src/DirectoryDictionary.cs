/*
 * Casts an object to BouncyCastle's AsymmetricCipherKeyPair and throws when the runtime type
 * differs.
 */
namespace IxdaRex
{
	internal sealed class DirectoryDictionary
	{
		internal static Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair OrderAssistant(object value)
		{
			return (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)value;
		}
	}
}
