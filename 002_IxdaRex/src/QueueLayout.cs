/*
 * Static slot for one DiskScope instance; it stays null until some code assigns it.
 */
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using MetaUI;
using AppKit;
using Seldevel.Settings;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	internal sealed class QueueLayout
	{
		internal static DiskScope managerMap;
	}
}
