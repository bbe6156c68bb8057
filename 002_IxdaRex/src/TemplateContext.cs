/*
 * TreeNodeFactory subclass that adds link behaviour only in IconDesigner.fontHandle mode; other
 * modes keep the base behaviour. After each base ProcessNetwork, the whole attributed string gets
 * an underline, a link URL, a pointing-hand cursor and a colour that depends on mh.Selected.
 * AllocateOutline reapplies only the colour. Clicking the link raises RegisterPartition with mh.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class TemplateContext : TreeNodeFactory
	{
		IconDesigner mode;

		public TemplateContext (IconDesigner type, BuilderList host, ServerService provider) : base (host, provider)
		{
			mode = type;
			if(mode == IconDesigner.fontHandle) {
				AutomaticLinkDetectionEnabled = false;
				// An empty dictionary keeps the text view from adding its own link styling over
				// the attributes set in ProcessNetwork.
				LinkTextAttributes = new NSDictionary ();
				Selectable = true;
				// The delegate is created only in this mode, so selection blocking and
				// ClearSelection apply only here.
				var selectionDelegate = new PaneInvoker ();
				selectionDelegate.SelectionChanged += ClearSelection;
				Delegate = selectionDelegate;
			}
		}

		public event Action<BuilderList> RegisterPartition;

		private void ClearSelection ()
		{
			var selectionLength = SelectedRange.Length;
			if(selectionLength > 0)
				SetSelectedRange (new NSRange (0, 0));
		}

		public override void ProcessNetwork (ComponentSerializer serializer)
		{
			base.ProcessNetwork (serializer);
			if (mode == IconDesigner.fontHandle) {
				var linkText = new NSMutableAttributedString (AttributedString);
				var fullRange = new NSRange (0, linkText.Length);
				linkText.AddAttribute (NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32 (1), fullRange);
				// The colour follows mh.Selected at the moment the text is rebuilt.
				linkText.AddAttribute (NSStringAttributeKey.ForegroundColor, (mh.Selected ? TreeNodeFactory.md : NSColor.Blue), fullRange);
				linkText.AddAttribute (NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, fullRange);
				linkText.AddAttribute (NSStringAttributeKey.Link, new NSUrl (PluginSet.OrderAssistant (11585)), fullRange);
				TextStorage.SetString (linkText);
			}
		}

		public override void ClickedOnLink (NSObject link, nuint charIndex)
		{
			if(RegisterPartition != null)
				RegisterPartition (mh);
		}

		public override NSView HitTest (CGPoint aPoint)
		{
			if (mode == IconDesigner.fontHandle) {
				var textSize = PluginService.OrderAssistant (AttributedString, TextContainer.Size);
				var localPoint = this.ConvertPointFromView (aPoint, ConditionCollection.filterAvailable);
				// The point is converted to local coordinates and checked against the measured
				// text width. The result picks base.RegisterPartition or base.HitTest.
				var outsideText = GroupContext.OrderAssistant (localPoint.X, textSize.Width);
				return outsideText ? base.RegisterPartition (aPoint) : base.HitTest (aPoint);
			}
			return base.HitTest (aPoint);
		}

		public override void AllocateOutline ()
		{
			base.AllocateOutline ();
			if (mode == IconDesigner.fontHandle) {
				var linkText = DeploymentType.OrderAssistant (AttributedString);
				var fullRange = new NSRange (0, linkText.Length);
				linkText.AddAttribute(NSStringAttributeKey.ForegroundColor, (mh.Selected ? TreeNodeFactory.md : NSColor.Blue), fullRange);
				TextStorage.SetString (linkText);
			}
		}

		private sealed class PaneInvoker : NSTextViewDelegate
		{
			public event Action SelectionChanged;

			public override void DidChangeSelection (Foundation.NSNotification notification)
			{
				if(SelectionChanged != null)
					SelectionChanged();
			}

			/// <summary>
			/// Each requested range is replaced by an empty range at index 0, so no text can stay
			/// selected.
			/// </summary>
			public override NSRange WillChangeSelection (NSTextView textView, NSRange oldSelectedCharRange, NSRange newSelectedCharRange)
			{
				// text selection disabling
				return new NSRange(0, 0);
			}
		}
	}
}
