/*
 * Declares three sealed holders with one static field each: a Security.Authorization, a plain
 * object and an AppKit.NSStatusItem.
 */
namespace IxdaRex
{
    internal sealed class AssemblyHelper
    {
        internal static Security.Authorization managerMap;
    }
    internal sealed class XmlFileQueue
    {
        internal static object managerMap;
    }
    internal sealed class AssemblyLayout
    {
        internal static AppKit.NSStatusItem managerMap;
    }
}
