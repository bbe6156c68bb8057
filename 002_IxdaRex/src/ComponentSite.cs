/*
 * Clears the caller's nullable CGPoint through the ref parameter, leaving it without a value.
 */
using CoreGraphics;

namespace IxdaRex
{
	internal sealed class ComponentSite
	{
		internal static void UncheckView( ref CGPoint? navigationHelper )
		{
			navigationHelper = null;
		}
	}
}
