/*
 * Returns value as an AuthExecuteBadReturnCodeException, or null for any other type.
 */
using IxdaRex.Mac;

namespace IxdaRex
{
	internal sealed class ServerConverter
	{

		internal static AuthExecuteBadReturnCodeException UncheckView( object value )
		{
			return value as AuthExecuteBadReturnCodeException;
		}
	}
}
