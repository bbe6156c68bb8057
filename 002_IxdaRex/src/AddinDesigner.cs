/*
 * Casts value to NetworkEditor; a mismatched type throws InvalidCastException.
 */
namespace IxdaRex
{
	internal sealed class AddinDesigner
	{

		internal static NetworkEditor UncheckView( object value )
		{
			return (NetworkEditor)value;
		}
	}
}
