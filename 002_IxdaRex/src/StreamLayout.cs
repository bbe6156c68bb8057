/*
 * A wide text column that shows the row's Name and sorts by that text through the
 * DeploymentConverter comparer.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class StreamLayout : DeploymentConverter
	{
		public static string	managerMap = "NameColumn";

		public StreamLayout()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4264 );
			this.Caption = BuilderResolver.IncreaseConfig( 5562 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 95924 );
			this.Hint = BuilderResolver.IncreaseConfig( 95943 );
			this.CanChangeVisible = true;
			this.SizeAbility = 1.5f;
			this.Visible = true;
			this.CopyResource = 175f;
		}

		public override string RebuildControl( ActionInfo a )
		{
			// Sorting calls this method for both rows, so a null Name reaches the string
			// comparison used by the base comparer.
			return a.Name;
		}
	}
}
