/*
 * Holds a saved window's position, splitter bar location and WindowDetails.
 */
using CoreGraphics;
using Seldevel.ViewModel;



namespace IxdaRex.Mac
{
	public class WindowState
	{
		public WindowState ()
		{
		}
		public ToolbarDesigner WindowPosition { get; set; }
		public float SplitterBarLocation { get; set;}
		public WindowDetails WindowDetails { get; set;}
	}
}
