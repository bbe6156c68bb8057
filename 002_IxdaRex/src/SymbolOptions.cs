namespace IxdaRex
{
	/// <summary>
	/// Error (lost packet) count column, the second of the grid. No version of the tree kept this
	/// class: it is written from its caller (SolutionCollection), from the name the row matches
	/// to its error cell (BitmapInfo, hidden string 4300) and from the lost-count statistic that
	/// the loss column reads (hidden string 94406).
	/// </summary>
	public sealed class SymbolOptions : Editor
	{
		public SymbolOptions()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4300 );
			this.Caption = BuilderResolver.IncreaseConfig( 4300 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 4300 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 94406 ) };
			this.Visible = true;
			this.CopyResource = 45f;
		}
	}
}
