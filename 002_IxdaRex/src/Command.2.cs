/*
 * Declares a static HostMaskAlertBinding holder and a public four-double value struct, copied on
 * assignment and all zero by default.
 */
using Seldevel;
using Seldevel.Controller;
using Seldevel.Alerts;
namespace IxdaRex
{
    internal sealed class CommandInfo
    {
        internal static HostMaskAlertBinding managerMap;
    }
    public struct CommandScope
    {
        public double managerMap;

        public double categoryInstance;

        public double timerPosition;

        public double captionHandle;
    }
}
