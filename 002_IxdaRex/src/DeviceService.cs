/*
 * Returns a float array's length as nuint, throwing NullReferenceException on null.
 */
using System;

namespace IxdaRex
{
	internal sealed class DeviceService
	{

		internal static nuint UncheckView( float[] values )
		{
			return (nuint)values.Length;
		}
	}
}
