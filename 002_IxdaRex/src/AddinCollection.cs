/*
 * Sealed exception type whose constructors take a message, or a message and inner exception, and
 * pass them straight to Exception's constructors.
 */
using System;
namespace IxdaRex
{
	public sealed class AddinCollection: Exception
	{
			public AddinCollection()
			{
		}
		public			AddinCollection				(String message) : base(message)
		{
		}
		public			AddinCollection				(String message, Exception innerException)	: base(message, innerException)
		{
		}
	}
}
