/*
 * Exception for a failed argument parse. It carries the fixed message "Error parsing argument" and
 * wraps the cause. It records the expected, actual and offending strings in Data under "Expected",
 * "Got" and "Parameter".
 */
using Exception = System.Exception;
using AggregateException = System.AggregateException;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

namespace IxdaRex
{
	public sealed class XmlFileContext : Exception
	{
		public XmlFileContext (Exception innerException, string expected, string actual, string offendingString) : base ("Error parsing argument", innerException)
		{
			this.Data ["Expected"] = expected;
			// ReSharper disable once VirtualMemberCallInConstructor
			this.Data ["Got"] = actual;
			// ReSharper disable once VirtualMemberCallInConstructor
			this.Data ["Parameter"] = offendingString;
		}
	}

}
