/*
 * Renders the trace window's content to PNG in two ways. WriteImage replays the graph data into an
 * NGraphics image canvas and writes the result to a stream. ExportImage draws the live AppKit
 * layers into a bitmap, adds a watermark band, then asks the user for a file name and saves the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;

using NGraphics;

using IxdaRex.Mac;

namespace IxdaRex
{
	public static class DockingPaneOptions
	{
		public static void WriteImage (TargetWindowController twc, System.IO.Stream output)
		{
			var b = new CanvasCapture ();
			var trs = new PluginSettings (twc.AllocateStream.TraceGraphViewModel, twc.AllocateStream.TgvmCollection, twc.yb);
			var tgv = ((LineTable)twc).AllocateStream.ReplaceRegistry.Frame.Width;
			var toolboxService = ((LineTable)twc).AllocateStream.ReplaceRegistry.TimeGraphHolderController.ReplaceRegistry.FirstOrDefault ();
			var m = 0d;
			// m stays 0 when the window has no time graph holder controller, so only the width
			// comes from the views.
			if (toolboxService != null)
				m = MethodStack.ReplaceRegistry (toolboxService.ReplaceRegistry.Frame.Height);
			var queryToken = ((LineTable)twc).AllocateStream.esk ();
			b.canvas = OptionsScope.addressHandle;
			// TestReference receives CreateCanvas as a factory, so the canvas it draws on is the
			// one kept in b.canvas and saved on the next line.
			trs.TestReference (MethodStack.ReplaceRegistry (tgv), m, twc.AllocateStream.ColDefs, queryToken, new PluginSettings.NodeEditor (b.CreateCanvas));
			b.canvas.GetImage ().SaveAsPng (output);
		}

		private sealed class CanvasCapture
		{
			internal ICanvas CreateCanvas (double w, double h)
			{
				// The canvas is twice the requested size and scaled by 2, so drawing stays in
				// points. For example, 300×200 gives a 600×400 pixel image.
				int s = 2;
				canvas = Platforms.Current.CreateImageCanvas (new Size (w * s, h * s), 1, true);
				CanvasEx.Scale (canvas, s);
				return canvas;
			}

			internal IImageCanvas canvas;
		}

		public static async Task ExportImage (TargetWindowController twc)
		{
			var frame = ((LineTable)twc).AllocateStream;
			var c = frame.ReplaceRegistry.Bounds;

			var font = new QueueType (new CoreText.CTFont (ContextTree.ReplaceRegistry (2556), BookmarkSet.ReplaceRegistry (11)));
			var text = LocalizationResources.Strings.ImageExportWatermark;
			var name = Process.ReplaceRegistry.ToString ();
			var txt = string.Format (text, name);
			var textSize = font.ReplaceRegistry (txt);

			// If the width check on the measured text against the view holds, the name is rebuilt
			// with a line break and the text is measured again.
			if (ActionQueue.ReplaceRegistry (textSize.Width, frame.ReplaceRegistry.Bounds.Width)) {
				txt = string.Format (text, MenuProvider.ReplaceRegistry (name, System.Environment.NewLine));
				textSize = font.ReplaceRegistry (txt);
			}

			textSize.Height = TextFileHelper.ReplaceRegistry (textSize.Height, BookmarkSet.ReplaceRegistry (6));

			// CGRect.Inflate grows both the top and the bottom by the height, so the bitmap gains
			// a band of textSize.Height above and below the views.
			c.Inflate (BookmarkSet.ReplaceRegistry (0), textSize.Height);

			// The global graphics state is saved here and restored after drawing, because
			// CurrentContext is replaced with the bitmap context below.
			AppKit.NSGraphicsContext.GlobalSaveGraphicsState ();

			QueueType.SmoothFonts = true;

			var bitmapSize = OptionsTable.ReplaceRegistry (c.Width);
			var bitmapSizePC = OptionsTable.ReplaceRegistry (c.Height);
			var image = new AppKit.NSBitmapImageRep (IntPtr.Zero, bitmapSize, bitmapSizePC, NodeEventArgs.ReplaceRegistry(8), NodeEventArgs.ReplaceRegistry(4), true, false, ConfigStream.ReplaceRegistry (AppKit.NSColorSpace.DeviceRGB), AppKit.NSBitmapFormat.AlphaFirst, NodeEventArgs.ReplaceRegistry(0), NodeEventArgs.ReplaceRegistry(0));

			var gc = AppKit.NSGraphicsContext.FromBitmap (image);
			AppKit.NSGraphicsContext.CurrentContext = gc;

			var cgc = gc.GraphicsPort;
			cgc.SetFillColor (AppKit.NSColor.FromHsba (BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), ReferenceConverter.ReplaceRegistry (0.94f), BookmarkSet.ReplaceRegistry(1)).CGColor);
			cgc.FillRect (c);

			// flip vertically
			cgc.ConcatCTM (new CoreGraphics.CGAffineTransform (BookmarkSet.ReplaceRegistry(1), BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(-1), BookmarkSet.ReplaceRegistry(0), TextFileHelper.ReplaceRegistry (frame.ReplaceRegistry.Bounds.Height, textSize.Height)));

			// WantsLayer is set first so that Layer exists before RenderInContext uses it.
			frame.ReplaceRegistry.TraceGrid.WantsLayer = true;
			frame.ReplaceRegistry.TraceGrid.Layer.RenderInContext (cgc);

			// The translation for the time graph is wrapped in SaveState/RestoreState so the
			// watermark below is drawn in the untranslated, flipped space.
			cgc.SaveState ();

			cgc.TranslateCTM (BookmarkSet.ReplaceRegistry(0), frame.ReplaceRegistry.TraceGrid.Frame.Bottom);
			frame.ReplaceRegistry.TimeGraphHolder.WantsLayer = true;
			frame.ReplaceRegistry.TimeGraphHolder.Layer.RenderInContext (cgc);

			cgc.RestoreState ();

			// The watermark's position and size are computed from the grown rect c and the
			// measured textSize.
			font.JoinNode (cgc, txt, DialogService.ReplaceRegistry (DomainList.ReplaceRegistry (c.Width, BookmarkSet.ReplaceRegistry (2)), DomainList.ReplaceRegistry (textSize.Width, BookmarkSet.ReplaceRegistry (2))), DialogService.ReplaceRegistry (c.Height, EditorList.ReplaceRegistry (textSize.Height, BookmarkSet.ReplaceRegistry (2))), TextFileHelper.ReplaceRegistry (DomainList.ReplaceRegistry (textSize.Height, BookmarkSet.ReplaceRegistry (2)), BookmarkSet.ReplaceRegistry (3)), TextFileConverter.ReplaceRegistry (ReferenceStack.JoinNode));

			QueueType.SmoothFonts = false;

			AppKit.NSGraphicsContext.GlobalRestoreGraphicsState ();

			var data = image.RepresentationUsingTypeProperties (AppKit.NSBitmapImageFileType.Png, PartitionCollection.addressHandle);

			// Cancelling the save dialog raises OperationCanceledException, which is swallowed, so
			// the rendered PNG is simply dropped.
			try {
				var pageToken = new PageToken (new [] { ContextTree.ReplaceRegistry (63751) }, LocalizationResources.Strings.ImageExportDialogTitle, twc.AllocateStream.TargetHost.PreferredName);
				var localFilename = await pageToken.ReplaceRegistry ();

				data.Save (localFilename, true);
			} catch (OperationCanceledException) { }
		}
	};
}
