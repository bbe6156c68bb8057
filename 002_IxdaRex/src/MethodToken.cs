/*
 * A packet-count column that displays TotalPacketCount when the row has a host and sorts on
 * TotalPacketCount for every row. It overrides both members it inherits from Editor, so the listed
 * statistic feeds neither display nor sorting here.
 */
using System;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class MethodToken : Editor
	{
        public static string	managerMap = "MethodToken";

        public MethodToken()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4253 );
			this.Caption = BuilderResolver.IncreaseConfig( 4253 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 4253 );
			this.Hint = BuilderResolver.IncreaseConfig( 94437 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 94548 ) };
			this.Visible = true;
			this.CopyResource = 50f;
		}

		public override string RebuildControl( ActionInfo a )
		{
			// Rows whose Host is empty show a blank cell even when they hold a count.
			return a.Host.IsEmpty() == false ? a.TotalPacketCount.ToString() : string.Empty;
		}

        public override int Compare( ActionInfo x, ActionInfo y )
        {
            // Sorting ignores Host, so blank cells still sort by their count; null rows come
            // first.
            return Nullable.Compare( x?.TotalPacketCount, y?.TotalPacketCount );
        }
    }
}
