/*
 * Static slot for an Action taking an AttachToken; null until assigned.
 */
using System;

namespace IxdaRex
{
	internal sealed class ViewLoader
	{
		internal static Action<Seldevel.Alerts.Actions.AttachToken> managerMap;
	}
}
