/*
 * A wide text column built directly on DomainTable that lists five statistics but adds no cell
 * text of its own. RebuildControl is not overridden, so cells get the DomainTable default of an
 * empty string.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class ContextEventArgs : DomainTable
	{
		public static string	managerMap = "DetailsColumn";

		public ContextEventArgs()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4482 );
			this.Caption = BuilderResolver.IncreaseConfig( 95804 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 95804 );
			this.Hint = BuilderResolver.IncreaseConfig( 95831 );
			this.CanChangeVisible = true;
			this.SizeAbility = 1.5f;
			// StatsNeeded holds five entries; nothing in this class reads them.
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 95300 ), BuilderResolver.IncreaseConfig( 4322 ), BuilderResolver.IncreaseConfig( 95136 ), BuilderResolver.IncreaseConfig( 4307 ), BuilderResolver.IncreaseConfig( 94406 ) };
			this.Visible = true;
			this.CopyResource = 150f;
		}

		/// <summary>
		/// Every pair of rows compares equal, so sorting on this column does not reorder rows.
		/// </summary>
		public override int Compare( ActionInfo x, ActionInfo y )
		{
			return 0;
		}
	}
}
