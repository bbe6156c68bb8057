/*
 * Static slot for one reflected MethodBase; null until assigned.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using StoreKit;

namespace IxdaRex
{
	internal sealed class TreeNodeDictionary
	{
		internal static System.Reflection.MethodBase managerMap;
	}
}
