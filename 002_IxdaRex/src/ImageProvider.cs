/*
 * Property attribute whose Order is, unless given, the source line where it is applied.
 */
using System;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
	[AttributeUsage (AttributeTargets.Property)]
	internal sealed class ImageProvider : WindowContext
	{
		public ImageProvider ([CallerLineNumber] int order = 0)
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
