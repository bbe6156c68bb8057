// Stand-in for Apple's AppKit framework (the host; draws nothing): the text system. Text views keep
// their text in a text storage and their selection (asking and telling the delegate); the layout
// manager measures text by an even estimate of glyph size, wrapping at the container width.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSText : NSView
	{
		string value = string.Empty;

		public NSText () { }

		public NSText (CGRect frameRect) : base (frameRect) { }

		public NSText (IntPtr handle) : base (handle) { }

		public virtual string Value { get => value; set => this.value = value ?? string.Empty; }

		public virtual NSFont Font { get; set; }

		public virtual NSTextAlignment Alignment { get; set; }

		public virtual NSColor TextColor { get; set; }

		public virtual NSColor BackgroundColor { get; set; }

		public virtual bool DrawsBackground { get; set; } = true;

		public virtual bool Editable { get; set; } = true;

		public virtual bool Selectable { get; set; } = true;

		public virtual bool HorizontallyResizable { get; set; }

		public virtual bool VerticallyResizable { get; set; } = true;

		public virtual CGSize MinSize { get; set; }

		public virtual CGSize MaxSize { get; set; }

		public virtual NSRange SelectedRange { get; set; }
	}

	public class NSTextView : NSText
	{
		public static readonly NSString DidChangeSelectionNotification = new NSString ("NSTextViewDidChangeSelectionNotification");

		public NSTextView () : this (CGRect.Empty) { }

		public NSTextView (CGRect frameRect) : base (frameRect)
		{
			TextContainer = new NSTextContainer (frameRect.Size) { TextView = this, WidthTracksTextView = true };
			LayoutManager = new NSLayoutManager ();
			LayoutManager.AddTextContainer (TextContainer);
			TextStorage = new NSTextStorage ();
			TextStorage.AddLayoutManager (LayoutManager);
		}

		public NSTextView (IntPtr handle) : base (handle)
		{
			TextContainer = new NSTextContainer (CGSize.Empty) { TextView = this, WidthTracksTextView = true };
			LayoutManager = new NSLayoutManager ();
			LayoutManager.AddTextContainer (TextContainer);
			TextStorage = new NSTextStorage ();
			TextStorage.AddLayoutManager (LayoutManager);
		}

		public virtual NSTextStorage TextStorage { get; }

		public virtual NSLayoutManager LayoutManager { get; }

		public virtual NSTextContainer TextContainer { get; set; }

		public virtual NSAttributedString AttributedString => TextStorage;

		public override string Value {
			get => TextStorage.Value;
			set => TextStorage.SetString (new NSAttributedString (value ?? string.Empty));
		}

		public virtual NSTextViewDelegate Delegate { get; set; }

		public virtual CGSize TextContainerInset { get; set; }

		public virtual NSParagraphStyle DefaultParagraphStyle { get; set; }

		public virtual NSDictionary LinkTextAttributes { get; set; }

		public virtual bool AutomaticLinkDetectionEnabled { get; set; }

		public virtual NSScrollView EnclosingScrollView {
			get {
				for (var view = Superview; view != null; view = view.Superview)
					if (view is NSScrollView scrollView)
						return scrollView;
				return null;
			}
		}

		// The delegate may change the new selection before it is taken, and hears of it after.
		public virtual void SetSelectedRange (NSRange charRange)
		{
			SelectedRange = Delegate?.WillChangeSelection (this, SelectedRange, charRange) ?? charRange;
			Delegate?.DidChangeSelection (NSNotification.FromName (DidChangeSelectionNotification, this));
		}

		// Called when a link in the text is clicked; no one clicks here.
		public virtual void ClickedOnLink (NSObject link, nuint charIndex) { }
	}

	public class NSTextViewDelegate : NSObject
	{
		public virtual NSRange WillChangeSelection (NSTextView textView, NSRange oldSelectedCharRange, NSRange newSelectedCharRange)
			=> newSelectedCharRange;

		public virtual void DidChangeSelection (NSNotification notification) { }
	}

	public class NSTextStorage : NSMutableAttributedString
	{
		internal readonly List<NSLayoutManager> LayoutManagers = new List<NSLayoutManager> ();

		public NSTextStorage () { }

		public NSTextStorage (string str) : base (str) { }

		public NSTextStorage (NSAttributedString other) : base (other) { }

		public virtual void AddLayoutManager (NSLayoutManager obj)
		{
			LayoutManagers.Add (obj);
			obj.TextStorage = this;
		}
	}

	public class NSTextContainer : NSObject
	{
		CGSize size;

		public NSTextContainer (CGSize size) { this.size = size; }

		internal NSTextView TextView;

		public virtual bool WidthTracksTextView { get; set; }

		// As wide as its text view (less the insets) when it tracks the view's width.
		public virtual CGSize Size {
			get => WidthTracksTextView && TextView != null ? new CGSize (TextView.Frame.Width - 2 * TextView.TextContainerInset.Width, size.Height) : size;
			set => size = value;
		}

		public virtual CGSize ContainerSize { get => Size; set => Size = value; }
	}

	public class NSLayoutManager : NSObject
	{
		// Glyphs are taken as 0.6 of the point size wide and lines as 1.2 of it high.
		const double DefaultPointSize = 13, GlyphWidth = 0.6, LineHeight = 1.2;

		readonly List<NSTextContainer> containers = new List<NSTextContainer> ();

		public virtual NSTextStorage TextStorage { get; internal set; }

		public virtual void AddTextContainer (NSTextContainer container) => containers.Add (container);

		// All the text is laid out in the first container.
		public virtual NSRange GetGlyphRange (NSTextContainer container)
			=> container == containers [0] ? new NSRange (0, TextStorage?.Length ?? 0) : new NSRange (0, 0);

		public virtual CGRect GetUsedRectForTextContainer (NSTextContainer container)
		{
			var text = container == containers [0] ? TextStorage?.Value ?? string.Empty : string.Empty;
			var font = text.Length > 0 ? TextStorage.GetAttribute (NSStringAttributeKey.Font, 0, out _) as NSFont : null;
			return new CGRect (CGPoint.Empty, Measure (text, font, container.Size.Width));
		}

		public virtual CGRect BoundingRectForGlyphRange (NSRange glyphRange, NSTextContainer container)
		{
			var text = TextStorage?.Value ?? string.Empty;
			var start = Math.Min ((int) glyphRange.Location, text.Length);
			var part = text.Substring (start, Math.Min ((int) glyphRange.Length, text.Length - start));
			var font = part.Length > 0 ? TextStorage.GetAttribute (NSStringAttributeKey.Font, start, out _) as NSFont : null;
			return new CGRect (CGPoint.Empty, Measure (part, font, container.Size.Width));
		}

		// The size of text in a font (by default 13 points), wrapped at width when that is above 0.
		internal static CGSize Measure (string text, NSFont font, nfloat width)
		{
			double size = font?.PointSize ?? DefaultPointSize, glyph = size * GlyphWidth;
			double limit = width > 0 ? (double) width : double.MaxValue, used = 0;
			var lines = 0;
			foreach (var line in (text ?? string.Empty).Split ('\n')) {
				used = Math.Max (used, Math.Min (line.Length * glyph, limit));
				lines += Math.Max (1, (int) Math.Ceiling (line.Length * glyph / limit));
			}
			return string.IsNullOrEmpty (text) ? CGSize.Empty : new CGSize (used, lines * size * LineHeight);
		}
	}

	public class NSParagraphStyle : NSObject
	{
		public virtual NSTextAlignment Alignment { get; set; }

		public virtual NSLineBreakMode LineBreakMode { get; set; }

		public virtual nfloat LineHeightMultiple { get; set; }

		public virtual nfloat MinimumLineHeight { get; set; }

		public virtual nfloat MaximumLineHeight { get; set; }

		public virtual float TighteningFactorForTruncation { get; set; }

		public virtual NSObject MutableCopy () => new NSMutableParagraphStyle {
			Alignment = Alignment,
			LineBreakMode = LineBreakMode,
			LineHeightMultiple = LineHeightMultiple,
			MinimumLineHeight = MinimumLineHeight,
			MaximumLineHeight = MaximumLineHeight,
			TighteningFactorForTruncation = TighteningFactorForTruncation,
		};
	}

	public class NSMutableParagraphStyle : NSParagraphStyle
	{
	}

	public enum NSUnderlineStyle
	{
		Single = 1,
	}

	public static class NSStringAttributeKey
	{
		public static readonly NSString Font = new NSString ("NSFont");
		public static readonly NSString ForegroundColor = new NSString ("NSColor");
		public static readonly NSString BackgroundColor = new NSString ("NSBackgroundColor");
		public static readonly NSString ParagraphStyle = new NSString ("NSParagraphStyle");
		public static readonly NSString UnderlineStyle = new NSString ("NSUnderline");
		public static readonly NSString Link = new NSString ("NSLink");
		public static readonly NSString Cursor = new NSString ("NSCursor");
	}

	// The AppKit attributes of a run of text, kept in a dictionary under their keys.
	public class NSStringAttributes
	{
		public NSMutableDictionary Dictionary { get; } = new NSMutableDictionary ();

		public NSFont Font {
			get => Dictionary [NSStringAttributeKey.Font] as NSFont;
			set => Dictionary [NSStringAttributeKey.Font] = value;
		}

		public NSColor ForegroundColor {
			get => Dictionary [NSStringAttributeKey.ForegroundColor] as NSColor;
			set => Dictionary [NSStringAttributeKey.ForegroundColor] = value;
		}

		public NSParagraphStyle ParagraphStyle {
			get => Dictionary [NSStringAttributeKey.ParagraphStyle] as NSParagraphStyle;
			set => Dictionary [NSStringAttributeKey.ParagraphStyle] = value;
		}
	}
}
