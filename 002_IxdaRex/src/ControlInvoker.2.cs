using Seldevel.Model;

namespace IxdaRex
{
	public sealed class ControlInvoker : DeploymentConverter
	{
		public static string	managerMap = "ControlInvoker";

		/// <summary>
		/// Configuration-name column (the row's setting cell); the only column that narrows
		/// GridType to the single timerPosition flag.
		/// </summary>
		public ControlInvoker()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4279 );
			this.Caption = BuilderResolver.IncreaseConfig( 94581 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 94581 );
			this.Hint = BuilderResolver.IncreaseConfig( 94596 );
			this.CanChangeVisible = true;
			this.SizeAbility = 1.5f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 4279 ) };
			this.Visible = true;
			this.CopyResource = 120f;
			this.GridType = MemoryCollection.timerPosition;
		}

		/// <summary>
		/// The cell shows the hop's ConfigName; sorting still compares that text through the base
		/// comparer.
		/// </summary>
		public override string RebuildControl( ActionInfo a )
		{
			return a.ConfigName;
		}
	}
}
