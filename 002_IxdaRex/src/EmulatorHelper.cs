/*
 * A numeric MemoryScope column that formats and sorts on one statistic. It starts hidden but users
 * can turn it on.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class EmulatorHelper : MemoryScope
	{
		public static string	managerMap = "AvgLatencyColumn";

		public EmulatorHelper()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4337 );
			this.Caption = BuilderResolver.IncreaseConfig( 94985 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 94992 );
			this.Hint = BuilderResolver.IncreaseConfig( 95023 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 95136 ) };
			// Visible starts false, unlike most sibling columns, while CanChangeVisible lets users
			// show it.
			this.Visible = false;
			base.CopyResource = 45f;
		}
	}
}
