/*
 * Holds one static UserAlertsView reference; AEAlertAction and ActionType alias the Seldevel alert
 * action classes here.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Seldevel.Alerts;
using Seldevel.Utils;
using AEAlertAction = Seldevel.Alerts.AlertAction;
using ActionType = Seldevel.Alerts.AlertActionType;
namespace IxdaRex
{
    internal sealed class CommandType
    {
        internal static IxdaRex.Mac.UserAlertsView managerMap;
    }
}
