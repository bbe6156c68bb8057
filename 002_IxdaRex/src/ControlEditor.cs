/*
 * Returns the runtime type handle of System.Text.RegularExpressions.Regex, taken through typeof.
 */
using System;

namespace IxdaRex
{
	internal sealed class ControlEditor
	{
		internal static RuntimeTypeHandle OrderAssistant()
		{
			return typeof (System.Text.RegularExpressions.Regex).TypeHandle;
		}
	}
}
