/*
 * Casts value to DirectoryService<ConfigManager>; any other delegate type throws
 * InvalidCastException.
 */
namespace IxdaRex
{
	internal sealed class DirectoryLayout
	{

		internal static DirectoryService<ConfigManager> UncheckView( object value )
		{
			return (DirectoryService<ConfigManager>)value;
		}
	}
}
