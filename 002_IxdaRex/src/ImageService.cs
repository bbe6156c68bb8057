/*
 * Returns the runtime type handle of Boolean, with no arguments.
 */
using System;

namespace IxdaRex
{
	internal sealed class ImageService
	{
		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( Boolean ).TypeHandle;
		}
	}
}
