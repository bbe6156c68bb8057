/*
 * Holds one static LiteHtmlNSInput reference; HostIEnumerable aliases a sequence of IHost here.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;
using IxdaRex.Mac;
using Seldevel.Model;
using HostIEnumerable = System.Collections.Generic.IEnumerable<Seldevel.Model.IHost>;
namespace IxdaRex
{
    internal sealed class GroupScope
    {
        internal static LiteHtmlSharp.Mac.LiteHtmlNSInput managerMap;
    }
}
