/*
 * Returns the runtime type handle of IxdaRex.Mac.UserAlertsView, taken through typeof.
 */
using System;

namespace IxdaRex
{
	internal sealed class DiskSerializer
	{
		internal static RuntimeTypeHandle OrderAssistant()
		{
			return typeof (IxdaRex.Mac.UserAlertsView).TypeHandle;
		}
	}
}
