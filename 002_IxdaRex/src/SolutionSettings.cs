/*
 * A numeric MemoryScope column that formats and sorts one statistic. It is hidden by default and
 * can be turned on by the user.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class SolutionSettings : MemoryScope
	{
        public static string	managerMap = "MaxLatencyColumn";

        public SolutionSettings()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4369 );
			this.Caption = BuilderResolver.IncreaseConfig( 95323 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 4369 );
			this.Hint = BuilderResolver.IncreaseConfig( 95332 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 4369 ) };
			// Starts hidden; CanChangeVisible set above lets users show it.
			this.Visible = false;
			base.CopyResource = 45f;
		}
	}
}
