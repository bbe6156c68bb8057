/*
 * IDictionary plus WindowSerializer, adding an add-or-update call with separate value factories.
 */
using System.Collections.Generic;
using Seldevel.Persistence;

namespace IxdaRex
{
	public interface Toolbox<A, T1> : IDictionary<A, T1>, WindowSerializer
	{
		T1 IncreaseConfig (A key, System.Func<A,T1> addValueFactory, System.Func<A,T1,T1> updateValueFactory);
	}
}
