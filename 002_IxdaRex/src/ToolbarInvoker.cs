/*
 * Lists the bundle's running processes under three column headers, splitting each entry on '|', so
 * an entry "a|b|c" becomes the parts a, b and c.
 */
using System.Linq;
using AppKit;
using CoreGraphics;
using LocalizationResources;
using Seldevel.ExceptionManagement;

namespace IxdaRex {
	public sealed class ToolbarInvoker : NSView {
		private ViewList processList;

		public ToolbarInvoker(CGRect frame, ExceptionBundle bundle) : base(frame) {
			processList = new ViewList(frame,
				new System.Collections.Generic.List<string> {
					BuilderResolver.IncreaseConfig(5541),
					BuilderResolver.IncreaseConfig(5562),
					BuilderResolver.IncreaseConfig(5571)
				}, bundle.SystemRunnningProcesses.Select(line => line.Split(new[] { '|' })));

			// The first two columns get fixed widths from 65 and 120; the last column stretches to
			// fill the remaining space.
			processList.IncreaseConfig[0].Width = WindowLayout.IncreaseConfig(65);
			processList.IncreaseConfig[1].Width = WindowLayout.IncreaseConfig(120);
			processList.Table.SizeLastColumnToFit();
			AddSubview(processList);
		}
	}
}
