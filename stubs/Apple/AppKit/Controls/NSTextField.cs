// Stand-in for Apple's AppKit framework (the host; draws nothing): text fields, their cells and
// delegate, secure fields and combo boxes. Fields hold their text and flags; combo boxes hold their
// items (or ask their data source) and their selection, and report selection changes.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public enum NSTextFieldBezelStyle
	{
		Rounded = 1,
	}

	public delegate bool NSControlCommand (NSControl control, NSTextView textView, Selector commandSelector);

	public class NSTextField : NSControl
	{
		public NSTextField () { base.Cell = new NSTextFieldCell (); }

		public NSTextField (CGRect frameRect) : base (frameRect) { base.Cell = new NSTextFieldCell (); }

		public NSTextField (IntPtr handle) : base (handle) { base.Cell = new NSTextFieldCell (); }

		public new NSTextFieldCell Cell {
			get => (NSTextFieldCell) base.Cell;
			set => base.Cell = value;
		}

		// The text is the cell's.
		public override string StringValue { get => Cell.StringValue; set => Cell.StringValue = value ?? string.Empty; }

		public virtual NSTextFieldDelegate Delegate { get; set; }

		public NSControlCommand DoCommandBySelector { get; set; }

		public virtual NSObject ObjectValue {
			get => new NSString (StringValue);
			set => StringValue = value?.ToString () ?? string.Empty;
		}

		public virtual string PlaceholderString { get => Cell.PlaceholderString; set => Cell.PlaceholderString = value; }

		public virtual bool Editable { get => Cell.Editable; set => Cell.Editable = value; }

		public virtual bool Selectable { get => Cell.Selectable; set => Cell.Selectable = value; }

		public virtual NSColor TextColor { get => Cell.TextColor; set => Cell.TextColor = value; }

		public virtual NSLineBreakMode LineBreakMode { get => Cell.LineBreakMode; set => Cell.LineBreakMode = value; }

		public virtual NSColor BackgroundColor { get; set; }

		public virtual bool DrawsBackground { get; set; }

		public virtual bool Bordered { get; set; }

		public virtual bool Bezeled { get => Cell.Bezeled; set => Cell.Bezeled = value; }

		public virtual NSTextFieldBezelStyle BezelStyle { get => Cell.BezelStyle; set => Cell.BezelStyle = value; }

		public override void SizeToFit ()
		{
			var text = NSLayoutManager.Measure (StringValue, Font, 0);
			SetFrameSize (new CGSize (text.Width + 4, text.Height + 4));
		}

		// Raised by the field editor as the user types and ends editing; no one types here.
		public virtual void DidChange (NSNotification notification) { }

		public virtual void DidEndEditing (NSNotification notification) { }

		public virtual void EndEditing (NSText textObj) { }
	}

	public class NSTextFieldCell : NSCell
	{
		public NSTextFieldCell () { }

		public NSTextFieldCell (string aString) { StringValue = aString; }

		public NSTextFieldCell (IntPtr handle) : base (handle) { }

		public virtual bool Editable { get; set; } = true;

		public virtual bool Selectable { get; set; } = true;

		public virtual NSColor TextColor { get; set; }

		public virtual string PlaceholderString { get; set; }

		public virtual bool Bezeled { get; set; } = true;

		public virtual NSTextFieldBezelStyle BezelStyle { get; set; }

		public virtual NSMenu Menu { get; set; }
	}

	public class NSTextFieldDelegate : NSObject
	{
		public virtual bool DoCommandBySelector (NSControl control, NSTextView textView, Selector commandSelector) => false;
	}

	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }

		public NSSecureTextField (IntPtr handle) : base (handle) { }
	}

	public class NSComboBox : NSTextField
	{
		public static readonly NSString SelectionDidChangeNotification = new NSString ("NSComboBoxSelectionDidChangeNotification");

		readonly List<NSObject> items = new List<NSObject> ();

		public NSComboBox () { }

		public NSComboBox (IntPtr handle) : base (handle) { }

		public virtual bool UsesDataSource { get; set; }

		public virtual NSComboBoxDataSource DataSource { get; set; }

		public new virtual NSComboBoxDelegate Delegate { get; set; }

		public event EventHandler SelectionChanged;

		public virtual nint SelectedIndex { get; private set; } = -1;

		// The items come from the data source when UsesDataSource is set, else from the own list.
		nint Count => UsesDataSource ? DataSource?.ItemCount (this) ?? 0 : items.Count;

		public virtual void Add (params NSObject [] objects) => items.AddRange (objects);

		public virtual void RemoveAll () => items.Clear ();

		public virtual void ReloadData () => NoteNumberOfItemsChanged ();

		public virtual void NoteNumberOfItemsChanged ()
		{
			if (SelectedIndex >= Count)
				SetSelection (-1);
		}

		public virtual void SelectItem (nint index) => SetSelection (index >= 0 && index < Count ? index : -1);

		public virtual void DeselectItem (nint index)
		{
			if (index == SelectedIndex)
				SetSelection (-1);
		}

		public virtual void Select (NSObject value) => SelectItem (items.IndexOf (value));

		void SetSelection (nint index)
		{
			if (index == SelectedIndex)
				return;
			SelectedIndex = index;
			Delegate?.SelectionChanged (NSNotification.FromName (SelectionDidChangeNotification, this));
			SelectionChanged?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSComboBoxDataSource : NSObject
	{
		public virtual nint ItemCount (NSComboBox comboBox) => 0;

		public virtual NSObject ObjectValueForItem (NSComboBox comboBox, nint index) => null;

		public virtual nint IndexOfItem (NSComboBox comboBox, string value) => -1;
	}

	public class NSComboBoxDelegate : NSObject
	{
		public virtual void SelectionChanged (NSNotification notification) { }

		// Raised as the list pops up; no one opens it here.
		public virtual void WillPopUp (NSNotification notification) { }
	}
}
