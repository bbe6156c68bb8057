/*
 * Declares a callback that receives an alert, action, condition and state, a changed-condition
 * flag, and trace arguments.
 */
using Seldevel.Alerts;
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void ProcessResolver( Alert alert, AlertAction action, AlertCondition condition, DirectorySite state, bool conditionDidChange, ITraceEventArgs traceEventArgs );
}
