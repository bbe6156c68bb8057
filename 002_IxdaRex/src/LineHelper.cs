using System;
using AppKit;

namespace IxdaRex
{
	/// <summary>
	/// Base view that steps a value: each scroll-wheel notch raises IncreaseConfig with +1 (up)
	/// or -1 (down).
	/// </summary>
	public class LineHelper : NSView
	{
		readonly bool flipped;

		public LineHelper(bool flipped)
		{
			this.flipped = flipped;
		}

		public event Action<int> IncreaseConfig;

		public override bool IsFlipped => flipped;

		public override void ScrollWheel(NSEvent theEvent)
		{
			try
			{
				var delta = theEvent.DeltaY;
				if (delta != 0 && IncreaseConfig != null)
				{
					IncreaseConfig(delta > 0 ? 1 : -1);
				}
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
