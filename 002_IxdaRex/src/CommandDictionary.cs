/*
 * A numeric MemoryScope column that displays and sorts on a single statistic, using the inherited
 * float formatting and comparison. Its Name and its statistic use the same lookup key.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class CommandDictionary : MemoryScope
	{
		public static string	managerMap = "TotalPacketCountColumn";

		public CommandDictionary()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4307 );
			this.Caption = BuilderResolver.IncreaseConfig( 94669 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 94676 );
			this.Hint = BuilderResolver.IncreaseConfig( 94707 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			// The same key as Name serves as the statistic, so the displayed value and the sort
			// order both read this one entry.
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 4307 ) };
			this.Visible = true;
			base.CopyResource = 45f;
		}
	}
}
