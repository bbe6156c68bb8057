/*
 * Joins four strings in order, treating null as empty; "a", null, "b", "c" gives "abc".
 */
namespace IxdaRex
{
	internal sealed class MenuItemInfo
	{

		internal static string UncheckView( string first, string second, string third, string fourth )
		{
			return first + second + third + fourth;
		}
	}
}
