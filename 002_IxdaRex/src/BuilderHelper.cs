/*
 * Compares two NSUrl references using the == operator defined for them.
 */
using Foundation;

namespace IxdaRex
{
	internal sealed class BuilderHelper
	{

		internal static bool UncheckView( NSUrl left, NSUrl right )
		{
			return left == right;
		}
	}
}
