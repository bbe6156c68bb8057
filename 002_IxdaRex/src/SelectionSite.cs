/*
 * Static slot for a string sequence, null until assigned; each enumeration may re-run a deferred
 * query.
 */
using System.Collections.Generic;
using MetaUI;
using Mustache;
using ScreenService;
using Seldevel.Alerts.Actions;
using Seldevel.Common;
using Seldevel.Persistence;
using IxdaRex;

namespace IxdaRex
{
	internal sealed class SelectionSite
	{
		internal static IEnumerable<string> managerMap;
	}
}
