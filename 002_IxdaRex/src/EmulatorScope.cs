/*
 * Keeps one static IProgressInfo reference, shared process-wide and null until assigned.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;
using IxdaRex.Mac;
using Seldevel.Model;
namespace IxdaRex
{
    internal sealed class EmulatorScope
    {
        internal static IProgressInfo managerMap;
    }
}
