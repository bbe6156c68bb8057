/*
 * Returns the runtime type handle of the closed interface IDictionary<string, object>, not of any
 * class that implements it.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
	internal sealed class PcitureEventArgs
	{

		internal static RuntimeTypeHandle UncheckView()
		{
			return typeof( System.Collections.Generic.IDictionary<string, object> ).TypeHandle;
		}
	}
}
