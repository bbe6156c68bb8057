// Stand-in for LiteHtmlSharp.Mac's views (LiteHtmlNSView, LiteHtmlNSWindow, LiteHtmlNSPanel, custom tag views): each view holds its HTML.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp.CoreGraphics;

namespace LiteHtmlSharp.Mac
{
	public interface ICustomTagView
	{
	}

	public class LiteHtmlNSButton : NSButton, ICustomTagView
	{
		public string ID { get; set; }
		public string Value { get; set; }
	}

	public class LiteHtmlNSInput : NSTextField, ICustomTagView
	{
	}

	public class LiteHtmlNSView : NSView
	{
		public LiteHtmlNSView(CGRect frame, string html) : base(frame)
		{
			LiteHtmlContainer = new CGContainer();
			LoadHtml(html);
		}

		public CGContainer LiteHtmlContainer { get; }

		/// <summary>The views made for custom tags while the document is laid out.</summary>
		public List<NSView> ViewElements { get; } = new List<NSView>();

		/// <summary>Raised when a custom tag's view is set up while the document is laid out.</summary>
		public event Action<ICustomTagView> CustomTabViewHasSetup;

		public void LoadHtml(string html)
		{
			LiteHtmlContainer.Document.Html = html;
		}

		/// <summary>The part of the document to draw; nothing is drawn here.</summary>
		public void SetViewport(CGRect viewport)
		{
		}
	}

	public class LiteHtmlNSWindow : NSWindow
	{
		public LiteHtmlNSWindow(CGRect frame, NSWindowStyle style, string html) : base(frame, style, NSBackingStore.Buffered, false)
		{
			LiteHtmlView = new LiteHtmlNSView(frame, html);
			ContentView = LiteHtmlView;
		}

		public LiteHtmlNSView LiteHtmlView { get; }
	}

	public class LiteHtmlNSPanel : NSPanel
	{
		public LiteHtmlNSPanel(CGRect frame, NSWindowStyle style) : base(frame, style, NSBackingStore.Buffered, false)
		{
			LiteHtmlView = new LiteHtmlNSView(frame, string.Empty);
			ContentView = LiteHtmlView;
		}

		public LiteHtmlNSPanel(CGRect frame, string html) : base(frame, NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
		{
			LiteHtmlView = new LiteHtmlNSView(frame, html);
			ContentView = LiteHtmlView;
		}

		public LiteHtmlNSView LiteHtmlView { get; }
	}
}
