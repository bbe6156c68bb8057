/*
 * Static slot holding a non-generic IList; it stays null until assigned, so readers check first.
 */
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace IxdaRex
{
    internal sealed class PackageEditor
    {
        internal static System.Collections.IList managerMap;
    }
}
