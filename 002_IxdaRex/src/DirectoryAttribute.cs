/*
 * Casts value to BitArray; null passes through, and a mismatch throws InvalidCastException.
 */
using System.Collections;

namespace IxdaRex
{
	internal sealed class DirectoryAttribute
	{

		internal static BitArray UncheckView( object value )
		{
			return (BitArray)value;
		}
	}
}
