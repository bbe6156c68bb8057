/*
 * Stores a license and a product id, given at construction, in read-only fields of a
 * NetworkCollection subclass.
 */
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class EmulatorToken : NetworkCollection
	{
		private readonly ILicense license;

		private readonly string productId;

		public EmulatorToken(ILicense license,string productId)
		{
			this.license = license;
			this.productId = productId;
		}
	}
}
