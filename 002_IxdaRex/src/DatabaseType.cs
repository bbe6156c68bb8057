/*
 * Holds one static ISummary reference; HostCollection aliases a read-only list of IHost for this
 * file.
 */
using System.Collections.Generic;
using Seldevel.Model;
using Seldevel.Utils;
using HostCollection = System.Collections.Generic.IReadOnlyList<Seldevel.Model.IHost>;
namespace IxdaRex
{
    internal sealed class DatabaseType
    {
        internal static Seldevel.Model.ISummary managerMap;
    }
}
