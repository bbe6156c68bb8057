/*
 * Sets up a visible, user-hideable ServerService entry whose caption, menu caption and hint come
 * from SVG_MarkerPathData, with size factor 1.5 and outline 150, that asks for five stats.
 */
using IxdaRex;
namespace IxdaRex
{
	public sealed class ConditionAttribute : ServerService
	{
		public static readonly string ColumnId = nameof(CollectorStatus);

		public ConditionAttribute() : base()
		{
			Name = nameof(IsDown);
			Caption = SVG_MarkerPathData.Down;
			MenuCaption = SVG_MarkerPathData.Down;
			Hint = SVG_MarkerPathData.DownHint;

			CanChangeVisible = true;
			SizeAbility = 1.5f;

			StatsNeeded = new[] {
				nameof(IsDown),
				nameof(MinLatency),
				nameof(AvgLatency),
				nameof(CollectorStatus),
				nameof(MaxLatency)
			};

			Visible = true;
			AllocateOutline = 150;
		}

		/// <summary>
		/// This always returns 0, so every pair counts as equal and sorting by this entry leaves
		/// rows in their existing relative order.
		/// </summary>
		public override int Compare(ComponentSerializer x, ComponentSerializer y)
		{
			return 0;
		}
	}
}
