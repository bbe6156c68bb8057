/*
 * Casts value to WindowSettings, throwing InvalidCastException when the type differs.
 */
namespace IxdaRex
{
	internal sealed class ViewSet
	{

		internal static WindowSettings UncheckView( object value )
		{
			return (WindowSettings)value;
		}
	}
}
