/*
 * Static Action slot, null until assigned; invoking it while null throws NullReferenceException.
 */
using System;

namespace IxdaRex
{
	internal sealed class TextFileOptions
	{
		internal static Action managerMap;
	}
}
