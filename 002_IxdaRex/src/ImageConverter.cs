/*
 * Narrows an nuint to int; in an unchecked context, values above int.MaxValue wrap.
 */
using System;

namespace IxdaRex
{
    internal sealed class ImageConverter
    {
        internal static int IncreaseConfig(nuint value)
        {
            return (int)value;
        }
    }
}
