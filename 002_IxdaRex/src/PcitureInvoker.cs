/*
 * Static slot for one Deployment instance; null until assigned.
 */
using AppKit;
using Seldevel.Common;
using Seldevel.Controller;

namespace IxdaRex
{
	internal sealed class PcitureInvoker
	{
		internal static Deployment managerMap;
	}
}
