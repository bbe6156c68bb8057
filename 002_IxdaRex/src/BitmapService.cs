/*
 * Allocates a new NSString array of the given length, every slot null.
 */
using Foundation;

namespace IxdaRex
{
	internal sealed class BitmapService
	{

		internal static NSString[] UncheckView( int length )
		{
			return new NSString[length];
		}
	}
}
