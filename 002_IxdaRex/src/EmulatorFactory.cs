/*
 * Holds one static Foundation NSDictionary shared across the whole process.
 */
using System.Timers;
using System.Xml.XPath;
namespace IxdaRex
{
    internal sealed class EmulatorFactory
    {
        internal static Foundation.NSDictionary managerMap;
    }
}
