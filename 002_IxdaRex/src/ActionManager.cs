/*
 * Returns the runtime type handle of Int64, the signed 64-bit integer.
 */
using System;

namespace IxdaRex
{
	internal sealed class ActionManager
	{
		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( Int64 ).TypeHandle;
		}
	}
}
