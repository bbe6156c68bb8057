/*
 * Returns value as an NSNumber, or null for any other type.
 */
using System.Runtime;
using Foundation;

namespace IxdaRex
{
	internal sealed class ProcessLayout
	{
		internal static NSNumber UncheckView( object value )
		{
			return value as NSNumber;
		}
	}
}
