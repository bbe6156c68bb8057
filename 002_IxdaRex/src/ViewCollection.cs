/*
 * Returns value as a TargetInvocationException, or null for any other type.
 */
using System.Reflection;

namespace IxdaRex
{
	internal sealed class ViewCollection
	{

		internal static TargetInvocationException UncheckView( object value )
		{
			return value as TargetInvocationException;
		}
	}
}
