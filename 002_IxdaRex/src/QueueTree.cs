/*
 * Static slot holding one Exception; null until assigned.
 */
using Seldevel.Controller;
using ScreenService;
using System.Dynamic;

namespace IxdaRex
{
	internal sealed class QueueTree
	{
		internal static System.Exception managerMap;
	}
}
