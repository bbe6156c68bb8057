/*
 * Casts an object to BouncyCastle AsymmetricCipherKeyPair; other types throw InvalidCastException.
 */
using Org.BouncyCastle.Crypto;

namespace IxdaRex
{
    sealed class EditorInfo
    {
        static internal AsymmetricCipherKeyPair ReplaceRegistry (object o)
        {
            return (AsymmetricCipherKeyPair)o;
        }
    }
}
