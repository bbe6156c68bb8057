/*
 * Declares holders for a static Foundation NSTimer and a static IPAddress, and a void callback for
 * client alert action arguments.
 */
using System.IO;
using System.Net.Http;
using Seldevel.Persistence;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;
namespace IxdaRex
{
    /// <summary>
    /// Inside this namespace the name MemoryStream binds to this class before
    /// System.IO.MemoryStream, despite the System.IO import.
    /// </summary>
    internal sealed class MemoryStream
    {
        internal static Foundation.NSTimer managerMap;
    }
    internal sealed class MemoryTree
    {
        internal static System.Net.IPAddress managerMap;
    }
    public delegate void MemoryType(Seldevel.Alerts.IClientAlertActionEventArgs args);
}
