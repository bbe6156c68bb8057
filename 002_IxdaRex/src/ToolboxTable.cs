/*
 * Casts value to NetworkInvoker, throwing InvalidCastException when the type differs.
 */
namespace IxdaRex
{
	internal sealed class ToolboxTable
	{

		internal static NetworkInvoker UncheckView( object value )
		{
			return (NetworkInvoker)value;
		}
	}
}
