/*
 * Returns the runtime type handle of the TemplateLayout type, with no arguments.
 */
using System;

namespace IxdaRex
{
	internal sealed class AddinAttribute
	{

		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( TemplateLayout ).TypeHandle;
		}
	}
}
