/*
 * Defines one call computing a float from a DomainTable and a target hostname string.
 */
using Seldevel.Utils;
namespace IxdaRex
{
    public interface FunctionToken
    {
        float IncreaseConfig(DomainTable hostLatencyStats, string targetHostname);
    }
}
