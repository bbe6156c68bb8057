using System;
using System.Net;
using MetaUI;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>A way to describe a network Host.</summary>
    [Contract(1)]
    public interface IHost
    {
        /// <summary>The DB code - The user does not care about this ID but it is used internally for linking to traceroute
        /// and aggregation data. And, also the object builder gets messed up if it doesn't appear.</summary>
        [Member(1)]
        [IxdaRex.OptionsEventArgs]
        int HostID                      { get; set; }

        /// <summary>The public IP address and also used for matching in Device.HostTable.</summary>
        [Member(2)]
        System.Net.IPAddress IPAddress { get; set; }

        /// <summary>
        /// Member(3) sits above the summary comment but still applies to HostName.
        /// </summary>
        [Member(3)]
        /// <summary>Name of the node minus .</summary>
        string HostName                { get; set; }

        /// <summary>
        /// Member(4) applies to AliasName.
        /// </summary>
        [Member(4)]
        /// <summary>User provided name/Comments.</summary>
        string AliasName               { get; set; }

        /// <summary>
        /// Has no Member number, so it is derived and not sent as a field.
        /// </summary>
        string PreferredName           { get; }

        /// <summary>
        /// Has no Member number, so it is derived and not sent as a field.
        /// </summary>
        string FullDisplayName         { get; }

        /// <summary>Versus Object.ToString, which is itself overriddable w/ ToText.</summary>
        /// <returns>A crude text representation of the host</returns>
        string ToText();

        /// <summary>This is used to determine how it can assume statuses of Skipped.</summary>
        bool IsEmpty();
    }
}
