/*
 * Keeps one static ContextEventArgs reference visible to the whole assembly.
 */
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class ContextQueue
    {
        internal static ContextEventArgs managerMap;
    }
}
