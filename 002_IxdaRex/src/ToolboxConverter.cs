/*
 * Converts an NSString to a .NET string through NSString's explicit conversion operator.
 */
using Foundation;

namespace IxdaRex
{
	internal sealed class ToolboxConverter
	{

		internal static string UncheckView( NSString value )
		{
			return (string)value;
		}
	}
}
