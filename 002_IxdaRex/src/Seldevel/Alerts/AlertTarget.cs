/*
 * Pairs a session ID string with an integer host ID to name one alert target.
 */
namespace Seldevel.Alerts
{
    public class AlertTarget
    {
        public string SessionId { get; set; }

        public int HostId { get; set; }
    }
}
