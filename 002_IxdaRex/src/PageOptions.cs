/*
 * A read-only, unselectable text view that shows one column's text for a row and also measures
 * text for that column, since it registers itself as the column's TextMeasurer. The constructor
 * puts a paragraph style and font into one attribute dictionary that both the shown string and
 * measurements use, so measured widths match what is drawn. RebuildControl sets the text from the
 * column for an item, and CopyResource picks the text colour from the row's selection state.
 */
using AppKit;
using CoreGraphics;
using Foundation;
namespace IxdaRex
{
	public class PageOptions : NSTextView, FunctionToken
	{
		[System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private DomainTable colDef;
		private ActionInfo currentItem;
		private string lastText;
		protected BitmapInfo qo;
		public static float qp;
		private NSMutableDictionary attributes;
		public PageOptions(BitmapInfo row, DomainTable column)
		{
			this.qo = row;
			this.BackgroundColor = NSColor.Clear;
			this.DrawsBackground = false;
			this.ColDef = column;
			column.TextMeasurer = this;
			this.Editable = false;
			this.Selectable = false;
			this.attributes = new NSMutableDictionary();
			NSMutableParagraphStyle nSMutableParagraphStyle = new NSMutableParagraphStyle();
			// Columns with neither a CommandTable nor an XmlFileEditor entry truncate in the
			// middle; the others truncate at the tail and switch to monospaced digits at the
			// current size.
			if (CommandTable.IncreaseConfig(column) == null && XmlFileEditor.IncreaseConfig(column) == null)
			{
				nSMutableParagraphStyle.TighteningFactorForTruncation = 10f;
				nSMutableParagraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
			}
			else
			{
				nSMutableParagraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
				base.Font = NSFont.MonospacedDigitSystemFontOfSize(base.Font.PointSize, NSFontWeight.Regular);
			}
			nSMutableParagraphStyle.Alignment = TextFileResolver.IncreaseConfig(column.Align);
			this.DefaultParagraphStyle = nSMutableParagraphStyle;
			this.TextContainerInset = new CGSize(0f, 3f);
			base.Alignment = TextFileResolver.IncreaseConfig(column.Align);
			this.attributes.Add(NSStringAttributeKey.ParagraphStyle, nSMutableParagraphStyle);
			// Added after the font may have been replaced above, so measuring uses the final font.
			this.attributes.Add(NSStringAttributeKey.Font, base.Font);
			base.MinSize = new CGSize(0f, 18f);
			// Runs last because it writes the foreground colour into attributes, which must exist
			// by then.
			this.CopyResource();
		}
		protected static NSColor qk = NSColor.AlternateSelectedControlText.ColorWithAlphaComponent(ComponentProvider.IncreaseConfig(0.95f));
		protected static NSColor categoryInstance = NSColor.ControlText.ColorWithAlphaComponent(ComponentProvider.IncreaseConfig(0.8f));
		public DomainTable ColDef
		{
			get
			{
				return this.colDef;
			}
			private set
			{
				this.colDef = value;
			}
		}
		public float IncreaseConfig(DomainTable column, string text)
		{
			NSAttributedString nSAttributedString = new NSAttributedString(text, this.attributes);
			return FormHelper.IncreaseConfig(nSAttributedString.Size.Width);
		}
		public override NSView HitTest(CGPoint aPoint)
		{
			// Returning null lets clicks pass through this text view; subclasses reach
			// NSTextView's own hit test through EnableFunction.
			return null;
		}
		protected NSView EnableFunction(CGPoint point)
		{
			return base.HitTest(point);
		}
		public virtual void RebuildControl(ActionInfo item)
		{
			this.currentItem = item;
			if (this.currentItem != null)
			{
				string str = this.ColDef.RebuildControl(this.currentItem);
				// Storage is rewritten only when ToolbarDictionary.IncreaseConfig passes for the
				// cached and new text; a null item leaves the shown text unchanged.
				if (ToolbarDictionary.IncreaseConfig(this.lastText, str))
				{
					((NSMutableAttributedString)base.TextStorage).SetString(new NSAttributedString(str, this.attributes));
					this.lastText = str;
				}
			}
		}
		public virtual void CopyResource()
		{
			NSColor nSColor;
			if (this.qo.Selected)
			{
				nSColor = PageOptions.qk;
			}
			else
			{
				nSColor = PageOptions.categoryInstance;
			}
			NSColor nSColor2 = nSColor;
			this.attributes[NSStringAttributeKey.ForegroundColor] = nSColor2;
			// TextColor is reassigned, and FunctionList.IncreaseConfig called, only when the
			// colour actually changes.
			if (nSColor2 != base.TextColor)
			{
				base.TextColor = nSColor2;
				FunctionList.IncreaseConfig(this);
			}
		}
	}
}
