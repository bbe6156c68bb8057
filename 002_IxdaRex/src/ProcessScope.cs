/*
 * Returns the runtime type handle of Nancy's CsrfApplicationStartup type.
 */
using System;
using Nancy.Security;

namespace IxdaRex
{
	internal sealed class ProcessScope
	{

		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( CsrfApplicationStartup ).TypeHandle;
		}
	}
}
