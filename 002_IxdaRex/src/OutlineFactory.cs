/*
 * A numeric MemoryScope column that formats and sorts one statistic using the inherited
 * width-based decimal logic. Name and statistic share one lookup key.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class OutlineFactory : MemoryScope
	{
        public static string	managerMap = "HopCountColumn";

        public OutlineFactory()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4322 );
			this.Caption = BuilderResolver.IncreaseConfig( 94834 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 94841 );
			this.Hint = BuilderResolver.IncreaseConfig( 94872 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 4322 ) };
			this.Visible = true;
			base.CopyResource = 45f;
		}
	}
}
