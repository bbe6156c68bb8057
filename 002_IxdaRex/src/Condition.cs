/*
 * Declares a void callback receiving IHostNameResolutionArgs and a holder for one static
 * ActionService; Timer aliases System.Timers.Timer here.
 */
using System.Threading;
using System.Timers;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Timer = System.Timers.Timer;
namespace IxdaRex
{
    public delegate void ConditionInvoker(IHostNameResolutionArgs args);
    internal sealed class ConditionList
    {
        internal static ActionService managerMap;
    }
}
