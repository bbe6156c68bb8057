/*
 * Casts value to DirectoryService<Assembly>; any other delegate type throws InvalidCastException.
 */
namespace IxdaRex
{
	internal sealed class AspectSettings
	{

		internal static DirectoryService<Assembly> UncheckView( object value )
		{
			return (DirectoryService<Assembly>)value;
		}
	}
}
