/*
 * Returns the runtime type handle of CommandLineOptions from the IxdaRex.Mac namespace.
 */
using System;
using IxdaRex.Mac;

namespace IxdaRex
{
	internal sealed class MenuItemLayout
	{
		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( CommandLineOptions ).TypeHandle;
		}
	}
}
