/*
 * Defines one query returning a mutable list of MenuEditor items for an id and a collector
 * database id over a from-to time range.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
using HostCollection = System.Collections.Generic.IReadOnlyList<Seldevel.Model.IHost>;
namespace IxdaRex
{
    public interface GroupSite
    {
        List<MenuEditor> RebuildControl(int id, int collectorDbId, DateTime from, DateTime to);
    }
}
