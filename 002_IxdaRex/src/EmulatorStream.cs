/*
 * Property attribute whose Order defaults to the source line number where it is applied.
 */
using System;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
	[AttributeUsage (AttributeTargets.Property)]
	internal sealed class EmulatorStream : WindowContext
	{
		public EmulatorStream ([CallerLineNumber] int order = 0)
		{
			Order = order;
		}

		public override int Order
		{
			get;
			set;
		}
	}
}
