/*
 * A segmented control used as a split button. Each action raises primaryClicked only when segment
 * 0 is selected. Afterwards it clears the selection of segments 0 and 1 so that neither stays
 * highlighted.
 */
using System;
using Foundation;
using AppKit;
using IxdaRex;
using ObjCRuntime;

namespace IxdaRex
{
	public sealed class StubLayout : NSSegmentedControl
	{
		Action primaryClicked;

		public StubLayout()
		{
		}

		/// <summary>
		/// Thread-safe subscribe through a CompareExchange retry loop; remove follows the same
		/// pattern.
		/// </summary>
		public void add_IncreaseConfig(Action handler) { var current = this.primaryClicked; Action previous; do { previous = current; current = System.Threading.Interlocked.CompareExchange(ref this.primaryClicked, (Action)Delegate.Combine(previous, handler), current); } while (current != previous); }
		public void remove_IncreaseConfig(Action handler) { var current = this.primaryClicked; Action previous; do { previous = current; current = System.Threading.Interlocked.CompareExchange(ref this.primaryClicked, (Action)Delegate.Remove(previous, handler), current); } while (current != previous); }
		
		/// <summary>
		/// The base method is not called, so the control's own target and action are never sent;
		/// returning false reports that.
		/// </summary>
		public override bool SendAction(Selector theAction, NSObject theTarget)
		{
			if (SelectedSegment == Database.IncreaseConfig(0))
			{
				primaryClicked();
			}
			
			SetSelected(false, Database.IncreaseConfig(0));
			SetSelected(false, Database.IncreaseConfig(1));
			
			return false;
		}
	}
}
