/*
 * Static slot for an Action taking an Exception; null until assigned.
 */
using System;
using System.Dynamic;
using ScreenService;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace IxdaRex
{
	internal sealed class TreeNodeInfo
	{
		internal static Action<Exception> managerMap;
	}
}
