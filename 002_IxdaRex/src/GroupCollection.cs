/*
 * Reports whether left is strictly longer than right; equal spans give false.
 */
using System;

namespace IxdaRex
{
	internal sealed class GroupCollection
	{

		internal static bool UncheckView( TimeSpan left, TimeSpan right )
		{
			return left > right;
		}
	}
}
