/*
 * Returns the runtime type handle of ControlQueue, taken through typeof.
 */
using System;

namespace IxdaRex
{
	internal sealed class CommandTree
	{
		internal static System.RuntimeTypeHandle OrderAssistant()
		{
			return typeof(ControlQueue).TypeHandle;
		}
	}
}
