/*
 * Narrows a CoreGraphics nfloat to float, which can drop precision where nfloat is double-sized.
 */
using System;
using CoreGraphics;

namespace IxdaRex
{
	internal sealed class AddinList
	{
		internal static float OrderAssistant(nfloat value)
		{
			return (float)value;
		}
	}
}
