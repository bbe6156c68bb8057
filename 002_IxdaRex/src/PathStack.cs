using System;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;

using NGraphics;

using LocalizationResources;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	/// <summary>
	/// Window that presents a graph canvas.
	/// </summary>
	public sealed class PathStack
		: NSWindow
	{
		AssemblyEditor canvasView;
		RegistryTree timeline;
		ICanvas canvas;

		/// <summary>
		/// Gets or sets the delegate to receive column definitions from the main window.
		/// </summary>
		/// <value>The canvas timegraph column representations.</value>
		public Func <MethodStream> GetColDisplayStates { get; set; }

		/// <summary>
		/// Gets or sets the delegate to receive the view height from the main window.
		/// </summary>
		/// <value>The timegraph height.</value>
		public Func <double> GetTimegraphHeight { get; set; }

		/// <summary>
		/// Gets or sets the delegate to receive the window width from the main window.
		/// </summary>
		/// <value>The canvas width.</value>
		public Func <double> GetCanvasWidth { get; set; }
		ActivatorProvider tabViewContent;

		public ToolbarContext IncreaseConfig {
			get { return PathOptions.IncreaseConfig (base.ContentView); }
			set { base.ContentView = value; }
		}

		/// <summary>
		/// Window that redraws its canvas whenever the provider raises its event or a timeline pass
		/// finishes.
		/// </summary>
		public PathStack (ActivatorProvider provider, PluginStack analyzers)
			: base (new CGRect (0, 0, 900, 800), NSWindowStyle.Closable | NSWindowStyle.Resizable | NSWindowStyle.Titled,
				NSBackingStore.Buffered, false)
		{
			tabViewContent = provider;

			// The 900 by 800 frame is applied again after the base constructor.
			SetFrame (new CGRect (0, 0, 900, 800), true);

			timeline = new RegistryTree (provider, analyzers, provider.DisplaySettings);

			canvasView = new AssemblyEditor (DrawGraph);

			ContentView = new ToolbarContext (canvasView);

			// The handler holds this window through the provider's event.
			provider.IncreaseConfig += new RegistryType (OnImageRendered);
		}

		/// <summary>
		/// Do all drawing.
		/// </summary>
		/// <param name="view">View to draw into.</param>
		void DrawGraph (NSView view)
		{
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			// A new canvas wraps the current graphics context on every draw, since that context is
			// only valid during this draw pass.
			canvas = new CGContextCanvas (context);

			timeline.ExtractDatabase (GetCanvasWidth.Invoke (), GetTimegraphHeight.Invoke (), tabViewContent.ColDefs,
				GetColDisplayStates.Invoke (), OnGraphFinishedDrawing);
		}

		/// <summary>
		/// Actions to perform after drawing finished.
		/// </summary>
		void OnGraphFinishedDrawing (int requestResult, Dictionary <int, ActionInfo> completionIndices, float period, bool complete)
		{
			// The completion callback may run off the main thread, and AppKit views must only be
			// touched on the main thread.
			BeginInvokeOnMainThread (new Action (OnImageRendered));
		}

		/// <summary>
		/// Redraws the canvas view.
		/// </summary>
		void OnImageRendered ()
		{
			FunctionList.IncreaseConfig ((NSView)canvasView);
		}

		/// <summary>
		/// Sets the content size.
		/// </summary>
		/// <returns>The canvas.</returns>
		/// <param name="newWidth">New width.</param>
		/// <param name="newHeight">New height.</param>
		ICanvas RequestPage (double newWidth, double newHeight)
		{
			// Resizes the window content and returns the canvas from the most recent draw, which
			// is null before the first draw.
			SetContentSize (new CGSize (newWidth, newHeight));
			return canvas;
		}
	}
}
