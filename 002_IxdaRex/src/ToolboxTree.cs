using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Service;
using Seldevel.Settings;
using Seldevel.Logging;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Menus;

namespace IxdaRex
{
	/// <summary>
	/// Shared PartitionType; because it is IDisposable, the owner must dispose it.
	/// </summary>
	internal sealed class ToolboxTree
	{
		internal static PartitionType managerMap;
	}
}
