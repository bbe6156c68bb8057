/*
 * Pairs a Security.Authorization with its AuthorizationStatus as two settable properties.
 */
using System.Security;

namespace IxdaRex
{
	/// <summary>
	/// Authorization Request Result
	/// </summary>
	public sealed class Selection
	{
		public Selection() {}

		public Security.Authorization Auth { get; set; }

		public Security.AuthorizationStatus Status { get; set; }
	}
}
