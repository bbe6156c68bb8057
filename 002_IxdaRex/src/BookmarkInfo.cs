/*
 * Returns the value as IDisposable when it implements that interface, else null.
 */
using System;

namespace IxdaRex
{
	internal static class BookmarkInfo
	{
		internal static IDisposable IncreaseConfig(object value)
		{
			return value as IDisposable;
		}
	}
}
