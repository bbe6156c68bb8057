using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Event args for a host name that has been resolved.
    /// </summary>
    [Contract(1)]
    public interface IHostNameResolutionArgs
    {
        /// <summary>
        /// The collector whose host was resolved.
        /// </summary>
        [Member(1)]
        string CollectorID    { get; set; }

        /// <summary>
        /// The host ID within that collector.
        /// </summary>
        [Member(2)]
        int HostID            { get; set; }

        /// <summary>
        /// The name the user gave the host.
        /// </summary>
        [Member(3)]
        string AliasName      { get; set; }

        /// <summary>
        /// The host name that resolution produced.
        /// </summary>
        [Member(4)]
        string HostName       { get; set; }
    }
}
