/*
 * Defines a 900 by 800 resizable window whose content view, an EmulatorManager, wraps a
 * DockingPaneSite drawn through DrawGraph. Drawing calls the three Func properties, so they must
 * be set before the first draw. The renderer reports its natural size through SizeCanvas, which
 * resizes the window content and hands back the canvas. Any change event from the model schedules
 * Node.ReplaceRegistry on the graph view on the main thread.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class ConnectionScope: NSWindow
	{
		static readonly CGRect DefaultFrame = new CGRect (0, 0, 900, 800);

		public EmulatorManager ReplaceRegistry
		{
			get { return (EmulatorManager)ContentView; }
			set { ContentView = value; }
		}

		private DockingPaneSite graphView;

		private PluginSettings renderer;

		private NGraphics.ICanvas canvas;

		private BookmarkStream displayModel;

		public Func<TemplateQueue> GetColDisplayStates { get; set; }

		public Func<double> GetTimegraphHeight { get; set; }

		public Func<double> GetCanvasWidth { get; set; }
		
		public ConnectionScope(BookmarkStream model, StreamManager behavior) : base
			(DefaultFrame, NSWindowStyle.Closable|NSWindowStyle.Titled|NSWindowStyle.Resizable, NSBackingStore.Buffered, false)
		{
			displayModel = model;
			SetFrame (DefaultFrame, true);
			renderer = new PluginSettings(model, behavior, model.DisplaySettings);
			graphView = new DockingPaneSite (DrawGraph);
			ReplaceRegistry = new EmulatorManager (graphView);

			model.ReplaceRegistry += OnDisplayChanged;
		}

		private void DrawGraph (NSView source)
		{
			var context = NSGraphicsContext.CurrentContext.GraphicsPort;

			// A new canvas is made over the current graphics context on every draw, so SizeCanvas
			// always returns the one for this pass.
			canvas = new NGraphics.CGContextCanvas (context);


			renderer.TestReference (GetCanvasWidth(), GetTimegraphHeight(), displayModel.ColDefs, GetColDisplayStates(),
				SizeCanvas);
		}


		private NGraphics.ICanvas SizeCanvas (double naturalWidth, double naturalHeight)
		{
			SetContentSize (new CoreGraphics.CGSize (naturalWidth, naturalHeight));
			return canvas;
		}


		private void OnDisplayChanged (int changeType, Dictionary<int, EmulatorSettings> changedPingers, float unitWidth,
			bool hasShorterWindow)
		{
			// The event may be raised off the main thread, so the UI work is queued there, and its
			// arguments are ignored.
			BeginInvokeOnMainThread (() => Node.ReplaceRegistry (graphView));
		}
	}
}
