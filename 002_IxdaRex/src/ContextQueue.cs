using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
using WindowController = Seldevel.Controller.WindowController;
namespace IxdaRex
{
    internal sealed class ContextQueue
    {
        internal static ContextEventArgs managerMap;
    }
}
