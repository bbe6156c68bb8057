/*
 * Keeps one shared static sequence of EditorScope items, null until something assigns it.
 */
using System.Collections.Generic;
namespace IxdaRex
{
    internal sealed class ActionSettings
    {
        internal static IEnumerable<EditorScope> managerMap;
    }
}
