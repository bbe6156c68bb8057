/*
 * Draws the labels of a latency ruler in a view. DiskEventArgs stores the settings, converter and
 * renderer passed to its constructor and reports a flipped coordinate system. DiskHelper's
 * DrawRect asks the converter for a latency scale sized to the view height, then draws one label
 * for each height entry through the renderer's font helper. Exceptions thrown while drawing are
 * passed to ProcessSite.Instance.
 */
using System;
using Foundation;
using AppKit;
using System.Net.NetworkInformation;
using ObjCRuntime;
using System.Net.Http;
using CoreGraphics;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class DiskHelper : DiskEventArgs
	{
		public DiskHelper (AspectToken a, AddinConverter b, ProjectManager c) : base(a, b, c)
		{
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
				renderer.IncreaseConfig (context, Bounds);
			
				float max_yValue = float.NaN;

				//draw latency ruler headers
				AddinConverter.GroupCollection lc = converter.GetLatencyScale (renderer.managerMap, (double)Bounds.Height);
				for (int j = 0; j < lc.LatencyHeights.Count; j++) {
					// Entry j is labelled with the value (j + 1) * LatencyIncrement, so an
					// increment of 5 gives labels for 5, 10, 15 and so on, formatted with the
					// scale's FormatString.
					var label = ConfigSet.IncreaseConfig (String.Format (lc.FormatString, (j + 1) * lc.LatencyIncrement), BuilderResolver.IncreaseConfig (3798));
					var stringSize = renderer.FontHelper.GetSize (label);
					// Each label sits 2 points below its scale height, because IsFlipped makes y
					// grow downward from the top edge.
					max_yValue = lc.LatencyHeights[j] + 2;

					renderer.FontHelper.Draw (context, label,
						x: stringSize.Width + 5,
						y: max_yValue,
						heightNumeral: renderer.FontHelper.CapHeight,
						colour: VectorStack.IncreaseConfig (Bookmark.LabelUnderlineColor));
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}

	public class DiskEventArgs : NSView
	{
		protected AddinConverter converter;
		protected ProjectManager renderer;
		protected AspectToken settings;

		public DiskEventArgs (AspectToken a, AddinConverter b, ProjectManager c)
		{
			settings = a;
			converter = b;
			renderer = c;
		}

		public DiskEventArgs (IntPtr a) : base (a)
		{
		}

		/// <summary>
		/// Returning true puts y = 0 at the top of the view, which is the origin every label
		/// position in DrawRect is measured from.
		/// </summary>
		public override bool IsFlipped
		{
			get {
				bool value = default(bool);
				try {
					value = true;
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return value;
			}
		}
	}
}
