/*
 * Holds one static reflected PropertyInfo, shared by all code in the process.
 */
namespace IxdaRex
{
    internal sealed class MemoryInvoker
    {
        internal static System.Reflection.PropertyInfo managerMap;
    }
}
