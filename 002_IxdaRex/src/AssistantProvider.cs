#if !DEBUG_BENCHMARK
using model = Seldevel.Model;
using Seldevel;
using Seldevel.Model;
using Seldevel.Utils;
#endif
namespace IxdaRex
{
    internal sealed class AssistantProvider
    {
        internal static AppKit.NSMenuItem[] managerMap;
    }
}
