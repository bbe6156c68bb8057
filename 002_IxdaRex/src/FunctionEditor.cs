/*
 * Returns an ISquad array's length as nuint; a null array throws.
 */
using System;
using Seldevel.Persistence;

namespace IxdaRex
{
	sealed class FunctionEditor
	{
		static internal nuint ReplaceRegistry (ISquad[] array)
		{
			return (nuint)array.Length;
		}
	}
}
