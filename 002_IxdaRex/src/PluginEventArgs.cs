/*
 * Holds one shared List of strings, null until some code creates it.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    internal sealed class PluginEventArgs
    {
        internal static List<string> addressHandle;
    }
}
