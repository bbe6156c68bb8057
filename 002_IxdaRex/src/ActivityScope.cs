/*
 * Holds a single static CommandStream reference shared across the whole process.
 */
using IxdaRex;
using Seldevel;
namespace IxdaRex
{
    internal sealed class ActivityScope
    {
        internal static CommandStream managerMap;
    }
}
