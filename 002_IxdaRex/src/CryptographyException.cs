using System;

namespace IxdaRex {
	/// <summary>
	/// Exception thrown when an cryptographic exception occurs
	/// </summary>
	public sealed class CryptographyException : Exception {

		/// <summary>
		/// Thrown for cryptographic failures; the second form keeps the underlying exception.
		/// </summary>
		public CryptographyException (string message) : base (message) {}

		public CryptographyException (string message, Exception innerException) : base (message, innerException) {}
	}
}
