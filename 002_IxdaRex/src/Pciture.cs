/*
 * Extends StreamList with a CopyResource event typed by DatabaseSerializer over Pciture itself.
 */
using Seldevel.Alerts.Actions;
using Seldevel.Persistence;
using Seldevel.Alerts;
using Seldevel.Settings.Server;

namespace IxdaRex
{
	public interface Pciture: StreamList
    {
        event DatabaseSerializer<Pciture> CopyResource;
    }
}
