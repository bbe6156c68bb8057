/*
 * Static slot for a FunctionHelper and ConditionHelper tuple; null until assigned.
 */
using System;
using Seldevel.Persistence;

namespace IxdaRex
{
	internal sealed class VectorToken
	{
		internal static Tuple<FunctionHelper, AddinConverter.ConditionHelper> managerMap;
	}
}
