/*
 * Casts value to Client, throwing InvalidCastException when the type differs.
 */
namespace IxdaRex
{
	internal sealed class ClientToken
	{

		internal static Client UncheckView( object value )
		{
			return (Client)value;
		}
	}
}
