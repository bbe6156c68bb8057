/*
 * Shared map from int keys to EmulatorSettings, null until some code creates it.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    internal sealed class ToolbarEventArgs
    {
        internal static Dictionary<int, EmulatorSettings> addressHandle;
    }
}
