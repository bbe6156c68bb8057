using MetaUI;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Event args from IPingServer.RouteChangedEvent/IPingClient.
    /// </summary>
    [Contract(1)]
    public interface IRouteChangeEventArgs
    {
        /// <summary>
        /// This member and HostIDs both use Member(1).
        /// </summary>
        [Member(1)]
        string CollectionID { get; set; }

        /// <summary>Current set of IDs that describe host status after that time.</summary>
        [Member(1)]
        int[] HostIDs       { get; set; }
    }
}
