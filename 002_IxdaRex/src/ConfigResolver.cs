/*
 * Extends PageOptions so that, when constructed with MemoryCollection.timerPosition, its text acts
 * as one clickable link. For that kind it styles the whole text with an underline, a color chosen
 * by qo.Selected, a pointing-hand cursor and a link attribute. It also keeps the selection
 * collapsed at the start. A click on the link raises LinkClicked with qo. Any other kind behaves
 * like the base class apart from the LinkClicked hook.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class ConfigResolver : PageOptions
	{
		MemoryCollection kind;

		public ConfigResolver(MemoryCollection position, BitmapInfo textStyle, DomainTable domainResolver) : base(textStyle, domainResolver)
		{
			kind = position;
			if (kind == MemoryCollection.timerPosition)
			{
				AutomaticLinkDetectionEnabled = false;
				// An empty dictionary stops the view from adding its own link styling, so only the
				// attributes set in RebuildControl apply.
				LinkTextAttributes = new NSDictionary ();
				Selectable = true;

				var selectionDelegate = new SelectionDelegate();
				selectionDelegate.SelectionChanged += ResetEmptySelection;
				Delegate = selectionDelegate;
			}
		}

		public event Action<BitmapInfo> LinkClicked;

		void ResetEmptySelection()
		{
			try
			{
				if (SelectedRange.Length == 0)
				{
					SetSelectedRange(new NSRange(0, 0));
				}
			}
			catch (Exception exception)
			{
				ProcessSite.Instance.IncreaseConfig(exception);
			}
		}

		public override void RebuildControl(ActionInfo settings)
		{
			base.RebuildControl(settings);
			if (kind == MemoryCollection.timerPosition)
			{
				var text = new NSMutableAttributedString (AttributedString);
				var textRange = new NSRange (0, text.Length);
				text.AddAttribute (NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32 ((int)NSUnderlineStyle.Single), textRange);
				// Blue is used unless qo.Selected is true, in which case PageOptions.qk is
				// applied.
				text.AddAttribute (NSStringAttributeKey.ForegroundColor, qo.Selected ? PageOptions.qk : NSColor.Blue, textRange);
				text.AddAttribute (NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, textRange);
				text.AddAttribute (NSStringAttributeKey.Link, new NSUrl (BuilderResolver.IncreaseConfig (11585)), textRange);
				TextStorage.SetString (text);
			}
		}

		public override void ClickedOnLink(NSObject link, nuint charIndex)
		{
			try
			{
				if (LinkClicked != null)
				{
					LinkClicked (qo);
				}
			}
			catch (Exception exception)
			{
				ProcessSite.Instance.IncreaseConfig (exception);
			}
		}

		public override NSView HitTest(CGPoint aPoint)
		{
			if (kind == MemoryCollection.timerPosition)
			{
				var textSize = AttributedString.GetSize (TextContainer.Size);
				var vectorPoint = ConvertPointFromView (aPoint, Stream.managerMap);
				// Only points to the left of the measured text width go to EnableFunction. Points
				// beyond the text fall through to the base hit test.
				var translatedValue = vectorPoint.X < textSize.Width;
				if (translatedValue)
				{
					return EnableFunction (aPoint);
				}
				return base.HitTest (aPoint);
			}
			return base.HitTest (aPoint);
		}

		public override void CopyResource()
		{
			base.CopyResource ();

			if (kind == MemoryCollection.timerPosition)
			{
				var text = ClientOptions.IncreaseConfig (AttributedString);
				var textRange = new NSRange (0, text.Length);
				text.AddAttribute (NSStringAttributeKey.ForegroundColor, qo.Selected ? PageOptions.qk : NSColor.Blue, textRange);
				TextStorage.SetString (text);
			}
		}

		sealed class SelectionDelegate : NSTextViewDelegate
		{
			public event Action SelectionChanged;

			public override void DidChangeSelection(NSNotification notification)
			{
				if (SelectionChanged != null)
				{
					SelectionChanged ();
				}
			}

			public override NSRange WillChangeSelection(NSTextView textView, NSRange oldSelectedCharRange,
				NSRange newSelectedCharRange)
			{
				// Every proposed selection is replaced with an empty range at index 0, so the text
				// cannot stay highlighted.
				return new NSRange (0, 0);
			}
		}
	}
}
