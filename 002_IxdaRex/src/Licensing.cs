using Org.BouncyCastle.Crypto;
namespace IxdaRex
{
}
