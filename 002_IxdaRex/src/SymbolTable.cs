/*
 * Static slot for an nfloat array; null until assigned.
 */
using System;

namespace IxdaRex
{
	internal sealed class SymbolTable
	{
		internal static System.nfloat[] managerMap;
	}
}
