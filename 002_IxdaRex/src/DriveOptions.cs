/*
 * Casts value to ComponentResolver, throwing InvalidCastException when the type differs.
 */
namespace IxdaRex
{
	internal sealed class DriveOptions
	{

		internal static ComponentResolver UncheckView( object value )
		{
			return (ComponentResolver)value;
		}
	}
}
