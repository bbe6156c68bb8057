/*
 * Returns the element count of a QueueProvider array as nuint; a null array throws
 * NullReferenceException.
 */
using System;
using System.Numerics;
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class SolutionSerializer
    {
        internal static nuint IncreaseConfig(QueueProvider[] items)
        {
            return (nuint)items.Length;
        }
    }
}
