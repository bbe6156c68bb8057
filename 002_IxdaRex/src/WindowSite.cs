/*
 * A column for the hop number whose captions, hint and listed statistics depend on the mode passed
 * to the constructor. Users cannot hide it. The cell shows the Hop value, but sorting ignores that
 * value and orders rows by Status, then HasTimegraph, then IsSelected.
 */
using System;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class WindowSite : DeploymentConverter
	{
		public static string	managerMap = "HopColumn";

		/// <summary>
		/// Passing MemoryCollection.categoryInstance picks one set of captions, hint and a single
		/// statistic; any other value picks the alternative set and adds a second statistic.
		/// </summary>
		public WindowSite( MemoryCollection a )
		{
			this.Name = BuilderResolver.IncreaseConfig( 4493 );
			this.Caption = ( a == MemoryCollection.categoryInstance ) ? BuilderResolver.IncreaseConfig( 4493 ) : BuilderResolver.IncreaseConfig( 95536 );
			this.MenuCaption = ( a == MemoryCollection.categoryInstance ) ? BuilderResolver.IncreaseConfig( 4493 ) : BuilderResolver.IncreaseConfig( 95536 );
			this.Hint = BuilderResolver.IncreaseConfig( ( a == MemoryCollection.categoryInstance ) ? 95549 : 95650 );
			// Users cannot hide this column.
			this.CanChangeVisible = false;
			this.SizeAbility = 0f;
			this.StatsNeeded = ( a == MemoryCollection.categoryInstance ) ? new string[] { BuilderResolver.IncreaseConfig( 4307 ) } : new string[] { BuilderResolver.IncreaseConfig( 4307 ), BuilderResolver.IncreaseConfig( 95697 ) };
			this.Visible = true;
			this.CopyResource = 45f;
		}

		public override string RebuildControl( ActionInfo a )
        {
            // Display only; Compare does not use Hop.
            return a.Hop.ToString();
        }

        public override int Compare( ActionInfo x, ActionInfo y )
        {
			// Collector status comparison
			var              a = Nullable.Compare( x?.Status, y?.Status );

			// Rows with equal status fall back to whether they have a timegraph.
			if( a == 0 )
			{
				a = Nullable.Compare( x?.HasTimegraph, y?.HasTimegraph );
			}

			// The last tie-breaker is selection state; null values of any key sort first.
			if( a == 0 )
			{
				a = Nullable.Compare( x?.IsSelected, y?.IsSelected );
			}

			return a;
		}
	}
}
