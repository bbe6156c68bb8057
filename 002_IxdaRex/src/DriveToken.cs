/*
 * Returns the runtime type handle of BuilderDesigner, taken through typeof.
 */
using System;

namespace IxdaRex
{
	internal sealed class DriveToken
	{
		internal static RuntimeTypeHandle OrderAssistant()
		{
			return typeof (BuilderDesigner).TypeHandle;
		}
	}
}
