/*
 * Casts value to ActivatorFactory, throwing InvalidCastException when the type differs.
 */
namespace IxdaRex
{
	internal sealed class ActivatorSet
	{

		internal static ActivatorFactory UncheckView( object value )
		{
			return (ActivatorFactory)value;
		}
	}
}
