/*
 * Static slot for a float array; null until assigned, and its length is fixed once created.
 */
using System.Net.Sockets;
using Seldevel.Common;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Model;
using Seldevel.Controller;
using System.Timers;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	internal sealed class RegistryTable
	{
		internal static float [] managerMap;
	}
}
