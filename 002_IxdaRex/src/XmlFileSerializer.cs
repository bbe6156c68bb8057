/*
 * Configures a fixed-visibility status entry of width 45. Its needed stats depend on icon size, it
 * renders the host's Hop and sorts by status flags.
 */
using System;
using IxdaRex;
namespace IxdaRex
{
	public sealed class XmlFileSerializer : DatabaseContext
	{
		public static readonly string ColumnId = nameof(CollectorStatus) + "ButtonColumn";

		public XmlFileSerializer(IconDesigner iconType) : base()
		{
			Name = ColumnId;
			Caption = SVG_MarkerPathData.Status;
			MenuCaption = SVG_MarkerPathData.Status;

			Hint = (iconType == IconDesigner.SmallIcon) ? SVG_MarkerPathData.StatusHint : SVG_MarkerPathData.StatusIconHint;
			CanChangeVisible = false;

			SizeAbility = 0;

			// Small icons need only CollectorStatus. Other icon types also need ITimegraph.
			StatsNeeded = (iconType == IconDesigner.SmallIcon) ? new[] {
				nameof(CollectorStatus)
				} : new[] {
				nameof(CollectorStatus),
				nameof(ITimegraph)
				};

			Visible = true;
			AllocateOutline = 45;
		}

		public override string ProcessNetwork(ComponentSerializer host)
		{
			return host.Hop.ToString();
		}

		public override int Compare(ComponentSerializer x, ComponentSerializer y)
		{
			// Ties fall through to HasTimegraph, then IsDown. Nulls sort first at each step.
			var result = Nullable.Compare(x?.CollectorStatus, y?.CollectorStatus);

			if (result == 0)
			{
				result = Nullable.Compare(x?.HasTimegraph, y?.HasTimegraph);
			}

			if (result == 0)
			{
				result = Nullable.Compare(x?.IsDown, y?.IsDown);
			}

			return result;
		}
	}
}
