/*
 * Declares a void callback for ISessionPersistenceModeChangedEventArgs, a holder for one static
 * function from DateTime to string, and a three-valued public enum.
 */
using System;
using System.Dynamic;
using System.Threading;
using System.Timers;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;
using Timer = System.Timers.Timer;
namespace IxdaRex
{
    public delegate void DeviceResolver(ISessionPersistenceModeChangedEventArgs args);
    internal sealed class DeviceSet
    {
        internal static Func<DateTime, string> managerMap;
    }
    public enum DeviceToken
    {
        managerMap = 0,
        categoryInstance = 1,
        timerPosition = 2
    }
}
