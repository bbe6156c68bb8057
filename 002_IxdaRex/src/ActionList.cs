/*
 * Returns value as a ReferenceToken, or null for any other type.
 */
namespace IxdaRex
{
	internal sealed class ActionList
	{
		internal static ReferenceToken UncheckView( object value )
		{
			return value as ReferenceToken;
		}
	}
}
