/*
 * Returns the runtime type handle of SymbolResolver, fixed when the code is compiled, with no
 * lookup by name.
 */
using System;
using Seldevel.Common;
using AngleSharp.Dom;

namespace IxdaRex
{
    internal sealed class PaneQueue
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(SymbolResolver).TypeHandle;
        }
    }
}
