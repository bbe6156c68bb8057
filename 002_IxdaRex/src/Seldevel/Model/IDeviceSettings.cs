using System.Collections.Generic;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// This describes the distinction between the display settings we want DataStore users to
    /// store so they are consistent across packetLog files created on the same machine.
    /// Now that settings is used, it may just store what it will use.
    /// 
    /// BTW Got bitten by regular controls being initialized before prerequisites were set, so
    /// for the moment I run ValidateSettings when the DisplaySettings change.
    /// (one example was DefaultTraceInterval - no good if you start tracing at 200 hops!)
    /// 
    /// Currently display settings are per collector, which is maybe obsolete.
    /// </summary>
    public interface IDeviceSettings
    {
        /// <summary>
        /// Device-level display option.
        /// </summary>
        bool KeepScreenOn            { get; set; }
        /// <summary>
        /// Earlier targets, stored as plain strings.
        /// </summary>
        List<string> TargetHistory   { get; set; }
    }
}
