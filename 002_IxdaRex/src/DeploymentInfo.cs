/*
 * Defines two asynchronous string-returning calls, one over a string dictionary and one over text
 * plus a flag, and one synchronous text call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.Controller;
namespace IxdaRex
{
    public interface DeploymentInfo
    {
        Task<string> IncreaseConfig(Dictionary<string, string> values);

        Task<string> RebuildControl(string text, bool enabled);

        void CopyResource(string text);
    }
}
