/*
 * Reports whether two nfloat values differ, true when they are unequal.
 */
using System;

namespace IxdaRex
{
	internal sealed class BitmapSite
	{
		internal static bool UncheckView( nfloat left, nfloat right )
		{
			return left != right;
		}
	}
}
