/*
 * Returns the runtime type handle of System.Guid, taken through typeof.
 */
using System;

namespace IxdaRex
{
	internal sealed class DiskStack
	{
		internal static RuntimeTypeHandle OrderAssistant()
		{
			return typeof (Guid).TypeHandle;
		}
	}
}
