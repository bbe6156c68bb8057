/*
 * A column that shows the row's IPString as text but sorts on IPInt. Order therefore follows the
 * IPInt values rather than string order of the displayed text.
 */
using System;

namespace IxdaRex
{
	public sealed class EditorSite : DeploymentConverter
	{
		public static string	managerMap = "IPColumn";

		public EditorSite()
		{
			this.Name = BuilderResolver.IncreaseConfig( 52701 );
			this.Caption = BuilderResolver.IncreaseConfig( 52701 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 95728 );
			this.Hint = BuilderResolver.IncreaseConfig( 95749 );
			this.CanChangeVisible = true;
			this.SizeAbility = 1f;
			this.Visible = true;
			// No StatsNeeded is set; display and sorting both use the row's own IP members.
			this.CopyResource = 135f;
		}

		public override string RebuildControl( ActionInfo a )
		{
			return a.IPString;
		}

		public override int Compare( ActionInfo x, ActionInfo y )
		{
			var              a = x.IPInt;
			// Sorting uses the IPInt values rather than the displayed IPString.
			return a.CompareTo( y.IPInt );
		}
	}
}
