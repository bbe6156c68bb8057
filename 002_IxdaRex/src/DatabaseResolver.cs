/*
 * Exports the trace view of an IconTable controller as PNG. The stream overload has RegistryTree
 * lay out the graph at the view's width and the first time graph's height. RegistryTree creates an
 * NGraphics image canvas through the callback it is given, and that canvas is then written to the
 * stream. The async overload renders the live view layers into an offscreen bitmap, adds a version
 * watermark, and saves the PNG to a path chosen in a save dialog.
 */
namespace IxdaRex
{
	using AppKit;
	using CoreGraphics;
	using CoreText;
	using Foundation;
	using LocalizationResources;
	using NGraphics;
	using System;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;

	/// <summary>
	/// Helpers for exporting a traceroute graph as a PNG image.
	/// </summary>
	public static class DatabaseResolver
	{
		public static void IncreaseConfig(IconTable controller, System.IO.Stream stream)
		{
			IImageCanvas canvas = null;
			var rend = new RegistryTree(controller.get_DisablePlugin().TraceGraphViewModel, controller.get_DisablePlugin().TgvmCollection, controller.ano);
			var bounds = controller.ContentViewController.View.Frame.Width;
			var firstChartData = controller.TimeGraphHolder.GraphViews.FirstOrDefault();
			// With no graph views the height falls back to 0 instead of failing on a null element.
			double graphHeight = firstChartData == null ? 0 : (double)firstChartData.get_IncreaseConfig().Frame.Height;
			MethodStream pageData = controller.TableView.SaveUserLayout();
			// The canvas variable is assigned only inside the callback, so ExtractDatabase must
			// invoke it before returning; otherwise canvas is still null when the image is saved.
			rend.ExtractDatabase(bounds, graphHeight, controller.get_DisablePlugin().ColDefs, pageData,
				(width, height) => canvas = global::NGraphics.Platforms.Current.CreateImageCanvas(new global::NGraphics.Size(width, height), 1.0, true));

			canvas.GetImage().SaveAsPng(stream);
		}

		public static async Task IncreaseConfig(IconTable controller)
		{
			ControlDesigner traceController = controller.ContentViewController.View;
			CGRect imageBounds = traceController.Bounds;
			VectorStream textRenderer = new VectorStream(new CTFont(BuilderResolver.IncreaseConfig(2590), 11));
			string watermarkFormat = Strings.ImageExportWatermark;
			string version = QueueSet.About.ToString();
			string watermark = string.Format(watermarkFormat, version);
			CGSize watermarkSize = textRenderer.GetSize(watermark);
			// If the one-line watermark is wider than the view, the version text is passed through
			// ConfigSet.IncreaseConfig with a newline and the result is measured again.
			if(watermarkSize.Width > traceController.Bounds.Width)
			{
				watermark = string.Format(watermarkFormat, ConfigSet.IncreaseConfig(version, Environment.NewLine));
				watermarkSize = textRenderer.GetSize(watermark);
			}
			// Six points of padding are added to the measured text height.
			watermarkSize.Height += 6;
			// Inflate grows the rectangle by that height at both top and bottom. The bitmap is
			// therefore the view height plus twice the padded watermark height: a 400-high view
			// with a 20-high watermark gives 440.
			imageBounds.Inflate(0, watermarkSize.Height);
			NSGraphicsContext.GlobalSaveGraphicsState();
			VectorStream.SmoothFonts = true;
			// 8 bits per sample, 4 samples with alpha, non-planar, alpha first. A row stride and
			// bits-per-pixel of 0 let AppKit compute them.
			NSBitmapImageRep bitmap = new NSBitmapImageRep(IntPtr.Zero, (nint)imageBounds.Width, (nint)imageBounds.Height, 8, 4, true, false, NSColorSpace.DeviceRGB, NSBitmapFormat.AlphaFirst, 0, 0);
			NSGraphicsContext graphicsContext = NSGraphicsContext.FromBitmap(bitmap);
			NSGraphicsContext.CurrentContext = graphicsContext;
			CGContext context = graphicsContext.GraphicsPort;
			context.SetFillColor(NSColor.FromHsba(0, 0, 0.94f, 1).CGColor);
			context.FillRect(imageBounds);
			// Flips the y axis about the view height plus one watermark height, so layer content
			// comes out upright in the bitmap.
			context.ConcatCTM(new CGAffineTransform(1, 0, 0, -1, 0, traceController.Bounds.Height + watermarkSize.Height));
			traceController.TraceGrid.WantsLayer = true;
			traceController.TraceGrid.Layer.RenderInContext(context);
			// The save/restore pair limits the shift to the grid's bottom edge to the time graphs,
			// so they render just below the grid. The watermark is then drawn without that shift.
			context.SaveState();
			context.TranslateCTM(0, traceController.TraceGrid.Frame.Bottom);
			traceController.TimeGraphHolder.WantsLayer = true;
			traceController.TimeGraphHolder.Layer.RenderInContext(context);
			context.RestoreState();
			textRenderer.DrawAt(context, watermark, imageBounds.Width / 2 - watermarkSize.Width / 2, imageBounds.Height - watermarkSize.Height * 2, watermarkSize.Height / 2 + 3, VectorStack.IncreaseConfig(ReferenceStack.GrayColor));
			// Font smoothing and the global graphics state are put back before the dialog opens,
			// so the dialog does not draw into the bitmap context.
			VectorStream.SmoothFonts = false;
			NSGraphicsContext.GlobalRestoreGraphicsState();
			NSData imageData = bitmap.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
			try
			{
				ClientSite saveDialog = new ClientSite(new string[]
				{
					BuilderResolver.IncreaseConfig(2617)
				}, Strings.ImageExportDialogTitle, controller.get_DisablePlugin().TargetHost.PreferredName);
				string fileName = await saveDialog.IncreaseConfig();
				imageData.Save(fileName, true);
			}
			catch(OperationCanceledException)
			{
			}
		}
	}
}
