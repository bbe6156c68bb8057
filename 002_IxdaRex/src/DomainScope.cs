/*
 * Defines a read-only session database id, a query returning MenuEditor items for an id over a
 * time range, and one parameterless call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Utils;
namespace IxdaRex
{
    public interface DomainScope
    {
        int SessionDbId {
            get;
        }
        List<MenuEditor> RebuildControl(int id, DateTime from, DateTime to);

        void IncreaseConfig();
    }
}
