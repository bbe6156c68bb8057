using System;
using Remoting;

namespace Seldevel.Settings
{
    /// <summary>
    /// Server settings that should be avaliable to the client in serialization for the configuration that may make
    /// IxdaRex more difficult to use if the client attempts to change as they may not be operating within collectors.
    ///
    /// These settings are always considered to be that of a collector.
    /// </summary>
    [Contract(1)]
    public interface ISharedSettings
    {
        /// <summary>
        /// The description of the configuration.
        /// </summary>
        [Member(1)]
        String Description            { get; set; }
        /// <summary>
        /// Latency at or above this level counts as a warning. It should stay below
        /// LatencyLevelCritical.
        /// </summary>
        [Member(2)]
        int LatencyLevelWarn          { get; set; }
        /// <summary>
        /// Latency at or above this level counts as critical.
        /// </summary>
        [Member(3)]
        int LatencyLevelCritical      { get; set; }
    }
}
