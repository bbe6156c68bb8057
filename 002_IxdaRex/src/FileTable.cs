/*
 * Reports whether two TimeSpans differ; for example, 1 second against 1000 milliseconds gives
 * false.
 */
using System;

namespace IxdaRex
{
	internal sealed class FileTable
	{

		internal static bool UncheckView( TimeSpan left, TimeSpan right )
		{
			return left != right;
		}
	}
}
