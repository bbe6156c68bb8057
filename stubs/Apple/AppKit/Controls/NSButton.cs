// Stand-in for Apple's AppKit framework (the host; draws nothing): buttons and their cells, pop-up
// buttons, sliders, steppers, segmented controls, progress indicators and matrices. They hold
// their titles, states, values and segments; a click done in code sends the action.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSBezelStyle
	{
		RegularSquare = 2,
		TexturedSquare = 8,
		TexturedRounded = 11,
		RoundRect = 12,
		Recessed = 13,
	}

	public enum NSButtonType
	{
		PushOnPushOff = 1,
		Switch = 3,
		Radio = 4,
		MomentaryChange = 5,
	}

	public enum NSSliderType
	{
		Linear = 0,
	}

	public enum NSTickMarkPosition
	{
		Below = 0,
	}

	public enum NSSegmentStyle
	{
		SmallSquare = 6,
		TexturedSquare = 8,
	}

	public enum NSProgressIndicatorStyle
	{
		Bar = 0,
		Spinning = 1,
	}

	public enum NSMatrixMode
	{
		Radio = 0,
	}

	public class NSButtonCell : NSCell
	{
		public NSButtonCell () { }

		public NSButtonCell (string title) { Title = title; }

		internal NSButtonType ButtonType;

		public virtual string Title { get; set; } = string.Empty;

		public virtual NSImage Image { get; set; }

		public virtual NSColor BackgroundColor { get; set; }

		public virtual NSBezelStyle BezelStyle { get; set; }

		public virtual bool Bordered { get; set; } = true;

		public virtual void SetButtonType (NSButtonType aType) => ButtonType = aType;
	}

	public class NSButton : NSControl
	{
		NSAttributedString attributedTitle;

		public NSButton () { base.Cell = new NSButtonCell (); }

		public NSButton (CGRect frameRect) : base (frameRect) { base.Cell = new NSButtonCell (); }

		public NSButton (IntPtr handle) : base (handle) { base.Cell = new NSButtonCell (); }

		public new NSButtonCell Cell {
			get => (NSButtonCell) base.Cell;
			set => base.Cell = value;
		}

		public virtual string Title {
			get => Cell.Title;
			set { Cell.Title = value ?? string.Empty; attributedTitle = null; }
		}

		public virtual NSAttributedString AttributedTitle {
			get => attributedTitle ?? new NSAttributedString (Title);
			set { Title = value?.Value; attributedTitle = value; }
		}

		public virtual NSCellStateValue State { get => Cell.State; set => Cell.State = value; }

		public virtual NSImage Image { get => Cell.Image; set => Cell.Image = value; }

		public virtual NSBezelStyle BezelStyle { get => Cell.BezelStyle; set => Cell.BezelStyle = value; }

		public virtual bool Bordered { get => Cell.Bordered; set => Cell.Bordered = value; }

		public virtual void SetButtonType (NSButtonType aType) => Cell.SetButtonType (aType);

		// The title's size with room for the bezel around it.
		public virtual CGSize SizeThatFits (CGSize size)
		{
			var text = NSLayoutManager.Measure (Title, Font, 0);
			return new CGSize (text.Width + 16 + (Image?.Size.Width ?? 0), Math.Max ((double) text.Height, (double) (Image?.Size.Height ?? 0)) + 6);
		}

		public override void SizeToFit () => SetFrameSize (SizeThatFits (Frame.Size));

		// A click done in code: an on/off button turns over, a radio button turns on, then the action is sent.
		public virtual void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			if (Cell.ButtonType == NSButtonType.Switch || Cell.ButtonType == NSButtonType.PushOnPushOff)
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			else if (Cell.ButtonType == NSButtonType.Radio)
				State = NSCellStateValue.On;
			SendAction (null, Target);
		}
	}

	public class NSPopUpButton : NSButton
	{
		// Pulls down or pops up: the same to a stand-in that shows no menu.
		public NSPopUpButton (CGRect buttonFrame, bool pullsDown) : base (buttonFrame) { }
	}

	public class NSSlider : NSControl
	{
		public NSSlider () { }

		public NSSlider (IntPtr handle) : base (handle) { }

		public virtual double MinValue { get; set; }

		public virtual double MaxValue { get; set; } = 1;

		public virtual double AltIncrementValue { get; set; }

		public virtual NSSliderType SliderType { get; set; }

		public virtual NSTickMarkPosition TickMarkPosition { get; set; }
	}

	public class NSStepper : NSControl
	{
		public NSStepper () { }

		public virtual double MinValue { get; set; }

		public virtual double MaxValue { get; set; } = 59;
	}

	public class NSSegmentedControl : NSControl
	{
		sealed class Segment
		{
			public string Label;
			public NSImage Image;
			public NSMenu Menu;
			public bool Selected;
			public nfloat Width;
		}

		readonly List<Segment> segments = new List<Segment> ();

		public NSSegmentedControl () { }

		public NSSegmentedControl (IntPtr handle) : base (handle) { }

		public virtual NSSegmentStyle SegmentStyle { get; set; }

		public virtual nint SegmentCount {
			get => segments.Count;
			set {
				while (segments.Count > value)
					segments.RemoveAt (segments.Count - 1);
				while (segments.Count < value)
					segments.Add (new Segment ());
			}
		}

		public virtual nint SelectedSegment => segments.FindIndex (s => s.Selected);

		public virtual string GetLabel (nint segment) => segments [(int) segment].Label;

		// Each segment is as wide as set, or else as its label or image needs.
		public virtual CGSize SizeThatFits (CGSize size)
		{
			var width = segments.Sum (s => s.Width > 0 ? (double) s.Width : (double) NSLayoutManager.Measure (s.Label, Font, 0).Width + (s.Image?.Size.Width ?? 0) + 12);
			return new CGSize (width, size.Height);
		}

		public virtual void SetLabel (string label, nint segment) => segments [(int) segment].Label = label;

		public virtual void SetImage (NSImage image, nint segment) => segments [(int) segment].Image = image;

		public virtual void SetMenu (NSMenu menu, nint segment) => segments [(int) segment].Menu = menu;

		public virtual void SetWidth (nfloat width, nint segment) => segments [(int) segment].Width = width;

		public virtual void SetSelected (bool selected, nint segment) => segments [(int) segment].Selected = selected;
	}

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator () { }

		public NSProgressIndicator (CGRect frameRect) : base (frameRect) { }

		public virtual double DoubleValue { get; set; }

		public virtual double MinValue { get; set; }

		public virtual double MaxValue { get; set; } = 100;

		public virtual bool Indeterminate { get; set; } = true;

		public virtual NSProgressIndicatorStyle Style { get; set; }

		// Nothing is drawn, so there is nothing to animate.
		public virtual void StartAnimation (NSObject sender) { }
	}

	// Matrix of button cells made from a prototype; radio (the one mode used): one cell is on.
	public class NSMatrix : NSControl
	{
		readonly nint columns;

		public NSMatrix (CGRect frameRect, NSMatrixMode aMode, NSButtonCell aCell, nint rowsHigh, nint colsWide) : base (frameRect)
		{
			columns = colsWide;
			Cells = Enumerable.Range (0, (int) (rowsHigh * colsWide)).Select (_ => {
				var cell = new NSButtonCell (aCell.Title);
				cell.SetButtonType (aCell.ButtonType);
				return cell;
			}).ToArray ();
		}

		public virtual NSButtonCell [] Cells { get; }

		public virtual nint SelectedRow { get; private set; } = -1;

		public virtual void SelectCell (nint row, nint column)
		{
			for (var i = 0; i < Cells.Length; i++)
				Cells [i].State = i == row * columns + column ? NSCellStateValue.On : NSCellStateValue.Off;
			SelectedRow = row;
		}
	}
}
