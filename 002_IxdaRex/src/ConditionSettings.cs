/*
 * Collects radio layouts into lists keyed by the lower-cased group name. When one member's state
 * changes, every other checked member of that group is unchecked, and then all affected members
 * raise their checked-changed event.
 */
using System.Collections.Generic;

namespace IxdaRex
{
	public sealed class ConditionSettings
	{
		private Dictionary<string, List<FunctionLayout>> groups = new Dictionary<string, List<FunctionLayout>>();

		public void IncreaseConfig(FunctionLayout control)
		{
			if (!groups.TryGetValue(control.GroupName.ToLowerInvariant(), out List<FunctionLayout> group))
			{
				group = new List<FunctionLayout>();
				groups.Add(control.GroupName.ToLowerInvariant(), group);
			}
			group.Add(control);
			// The plain assignment replaces any earlier handler, so the last manager a layout was
			// added to wins.
			control.GroupStateChanged = OnGroupStateChanged;
		}

		private void OnGroupStateChanged(FunctionLayout layout)
		{
			List<FunctionLayout> layouts = groups[layout.GroupName.ToLowerInvariant()];
			List<FunctionLayout> changedLayouts = new List<FunctionLayout>();
			foreach (FunctionLayout l in layouts)
			{
				if ((object)l != layout && l.Checked)
				{
					// The handler is swapped out while unchecking, so this state change does not
					// re-enter OnGroupStateChanged. It is restored right after.
					l.GroupStateChanged = ReferenceInfo.managerMap;
					l.Checked = false;
					l.GroupStateChanged = OnGroupStateChanged;
					changedLayouts.Add(l);
				}
			}
			// The layout that triggered the change raises its event last.
			changedLayouts.Add(layout);
			foreach (FunctionLayout layout2 in changedLayouts)
			{
				layout2.RaiseCheckedChanged();
			}
		}
	}
}
