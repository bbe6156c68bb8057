/*
 * Static slot for a list of MetaUI MetaSetting items, null until assigned; List is not
 * thread-safe, so concurrent writers need outside locking.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.PacketGenerator;
using System.Collections.Generic;
using Seldevel.Settings;

namespace IxdaRex
{
	internal sealed class TextFileInfo
	{
		internal static System.Collections.Generic.List<MetaUI.MetaSetting> managerMap;
	}
}
