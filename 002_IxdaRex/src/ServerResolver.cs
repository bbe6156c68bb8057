/*
 * Static slot for one AppKit NSEvent. It stays null until code assigns it, and being static it is
 * shared by every reader in the assembly.
 */
using System.IO.Compression;
using System.Net.Sockets;
using AppKit;
using Mono.Unix;
using Mono.Unix.Native;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NGraphics;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace IxdaRex
{
	internal sealed class ServerResolver
	{
		internal static NSEvent managerMap;
	}
}
