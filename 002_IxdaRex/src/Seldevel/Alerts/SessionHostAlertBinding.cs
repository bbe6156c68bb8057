/*
 * Links an alert ID to one session ID and one host ID under its own binding ID. The parameterless
 * constructor leaves every field at its default.
 */
namespace Seldevel.Alerts
{
    public class SessionHostAlertBinding
    {
        public SessionHostAlertBinding() { }

        public SessionHostAlertBinding(int id, int alertID, string sessionID, int hostID)
        {
            this.ID = id;
            this.AlertID = alertID;
            SessionID = sessionID;
            HostID = hostID;
        }

        public int ID { get; set; }

        public int AlertID { get; set; }

        public string SessionID { get; set; }

        public int HostID { get; set; }
    }
}
