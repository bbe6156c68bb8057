/*
 * Plain data object pairing an alert ID with a host ID; the empty constructor lets it be created
 * first and filled in afterwards.
 */
using System;
using Remoting;

namespace Seldevel.Alerts
{
    [ConstructClass(ConstructType.All)]
    public class SessionAlertConfig : ISessionAlertConfig
    {
        public SessionAlertConfig()
        {
        }

        public Int32 AlertId
        {
            get;
            set;
        }

        public Int32 HostId
        {
            get;
            set;
        }
    }
}
