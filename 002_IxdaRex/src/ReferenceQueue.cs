/*
 * Static slot holding one System.Type; null until assigned.
 */
using System;

namespace IxdaRex
{
	internal sealed class ReferenceQueue
	{
		internal static Type managerMap;
	}
}
