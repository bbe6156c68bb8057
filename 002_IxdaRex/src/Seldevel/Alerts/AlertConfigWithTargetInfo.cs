/*
 * Wraps an AlertConfig with its host mask bindings, which start empty, and an integer Targets
 * count.
 */
using System.Collections.Generic;

namespace Seldevel.Alerts
{
    public class AlertConfigWithTargetInfo
    {
        public IList<HostMaskAlertBinding> Masks { get; } = new List<HostMaskAlertBinding>();

        public AlertConfig Config { get; set; }

        public int Targets { get; set; }
    }
}
