/*
 * Holds one shared nfloat array in a static field, null until assigned.
 */
using System;

namespace IxdaRex
{
	internal sealed class CommandHelper
	{
		internal static nfloat[] urlHeader;
	}
}
