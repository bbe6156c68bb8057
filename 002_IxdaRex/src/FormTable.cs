/*
 * Exception that carries only the given message.
 */
using System;

namespace IxdaRex {
	public sealed class FormTable : Exception
	{
		public FormTable(string message) : base(message) {

		}
	}
}
