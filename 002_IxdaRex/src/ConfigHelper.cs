/*
 * Keeps one static IxdaRex.Mac.WindowState reference shared across the process.
 */
namespace IxdaRex
{
    internal sealed class ConfigHelper
    {
        internal static IxdaRex.Mac.WindowState managerMap;
    }
}
