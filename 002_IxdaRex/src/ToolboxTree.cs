/*
 * Static slot holding one disposable PartitionType; it stays null until assigned.
 */
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace IxdaRex
{
	internal sealed class ToolboxTree
	{
		internal static PartitionType managerMap;
	}
}
