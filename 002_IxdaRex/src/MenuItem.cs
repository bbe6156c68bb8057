/*
 * Declares a static ICollector holder, an async byte-returning contract, and a void trace-event
 * callback.
 */
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Licensing;
namespace IxdaRex
{
    internal sealed class MenuItemResolver
    {
        internal static Seldevel.Controller.ICollector managerMap;
    }
    public interface MenuItemSet
    {
        /// <summary>
        /// Omitting value passes -1; the default is compiled into each call site.
        /// </summary>
        Task<byte[]> IncreaseConfig(string name, ILicense license, int value=-1);
    }
    public delegate void MenuItemToken(ITraceEventArgs args);
}
