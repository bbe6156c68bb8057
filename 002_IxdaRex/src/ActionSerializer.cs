/*
 * Returns the runtime type handle of UInt64, the unsigned 64-bit integer.
 */
using System;

namespace IxdaRex
{
	internal sealed class ActionSerializer
	{

		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( UInt64 ).TypeHandle;
		}
	}
}
