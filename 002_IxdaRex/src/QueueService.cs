/*
 * Static slot for one reflected MethodInfo; null until assigned.
 */
using System.Reflection;
using ScreenService;

namespace IxdaRex
{
	internal sealed class QueueService
	{
		internal static MethodInfo managerMap;
	}
}
