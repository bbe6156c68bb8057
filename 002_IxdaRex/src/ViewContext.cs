/*
 * Delegate receiving ISettingsChangedEventArgs; as a multicast delegate, every subscribed handler
 * gets the same args.
 */
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Seldevel.Licensing;

namespace IxdaRex
{
	public delegate void ViewContext (ISettingsChangedEventArgs args);
}
