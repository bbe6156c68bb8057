/*
 * Holds one shared List of IComment, null until some code creates it.
 */
using System.Collections.Generic;
using Seldevel.Model;

namespace IxdaRex
{
    internal sealed class PluginInvoker
    {
        internal static List<IComment> addressHandle;
    }
}
