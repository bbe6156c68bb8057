/*
 * Gives left-aligned entries that render a host as the value of their first needed stat and sort
 * hosts by comparing those strings.
 */
using System;
using IxdaRex;
namespace IxdaRex
{
	public class DatabaseContext : ServerService
	{
		public DatabaseContext() : base()
		{
			Align = DatabaseSerializer.Left;
		}

		public override int Compare(ComponentSerializer x, ComponentSerializer y)
		{
			var xName = ProcessNetwork(x);
			var yName = ProcessNetwork(y);

			return xName.CompareTo(yName);
		}

		public override string ProcessNetwork(ComponentSerializer host)
		{
			if (StatsNeeded?.Length > 0)
			{
				// The first name in StatsNeeded picks the stat definition, whose value on this
				// host becomes the text. With no needed stats the text is empty.
				return host.Stats[host.Stats.StatDefs[StatsNeeded[0]]];
			}

			return string.Empty;
		}
	}
}
