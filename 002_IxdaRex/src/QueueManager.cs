/*
 * Enum with Undefined = 0, so default(QueueManager) is Undefined.
 */
using Seldevel.Alerts;
using Seldevel.Settings.Server;
using Seldevel.Common;

namespace IxdaRex
{
	public enum QueueManager
	{
		Undefined = 0,
		Email = 1,
		Http = 2,
		Audio = 3
	}
}
