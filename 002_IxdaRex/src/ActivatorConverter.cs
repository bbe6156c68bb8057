/*
 * An AspectContext subclass that holds a helper for parsing one hexadecimal string into a byte.
 */
using System;
using System.Net.NetworkInformation;
using CoreGraphics;
using Foundation;
using AppKit;

namespace IxdaRex
{
    public sealed class ActivatorConverter : AspectContext
    {
        static Func<string, byte> hexByteParser = (x) => byte.Parse (x, System.Globalization.NumberStyles.HexNumber);
    }
}
