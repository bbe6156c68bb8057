/*
 * Returns true when two Type values differ, using Type's overloaded inequality operator.
 */
using System;

namespace IxdaRex
{
    internal sealed class PathScope
    {
        internal static bool IncreaseConfig(Type left, Type right)
        {
            return left != right;
        }
    }
}
