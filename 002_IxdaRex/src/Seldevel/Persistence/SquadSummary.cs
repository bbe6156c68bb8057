/*
 * Data record for a squad summary, whose entries live in a list. The constructor starts that list
 * empty, so Entries is non-null on a new instance, although its public setter can replace it with
 * null.
 */
using System;
using System.Collections.Generic;
using Remoting;

namespace Seldevel.Persistence
{
	[ConstructClass(ConstructType.All)]
	public class SquadSummary : ISquadSummary
	{
        public List<ISquadSummaryEntry> Entries { get; set; }

		public SquadSummary ()
		{
            Entries = new List<ISquadSummaryEntry>();
		}

        public int DbId { get; set; }

        public bool IsAllTargets { get; set; }

        public Guid Guid { get; set; }

        public int SquadDbId { get; set; }

        public string Description { get; set; }
    }
}
