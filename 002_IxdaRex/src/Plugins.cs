/*
 * Two native controls, a combo box and a slider, implement StreamList and raise focus events
 * before AppKit's own responder handling runs. The combo box also raises an event when editing
 * ends, and the slider raises one when its value changes. The combo box keeps a private list of
 * display-text and function-name pairs next to its native items, so each add and clear updates
 * both lists and then tells the control to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using NGraphics;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace IxdaRex
{
	/// <summary>
	/// A native Cocoa combo box control.
	/// </summary>
	public sealed class PluginHelper : NSComboBox, StreamList
	{
		private DatabaseSerializer<StreamList> lostFocus;
		private DatabaseSerializer<StreamList> gotFocus;
		private DatabaseSerializer<PluginHelper> editingEnded;
		/// <summary>
		/// Kept in the same order as the native items, because EnableFunction adds to and clears
		/// both together.
		/// </summary>
		private List<ComboItem> items = new List<ComboItem>();
	
		public event DatabaseSerializer<StreamList> IncreaseConfig {
			add { lostFocus = (DatabaseSerializer<StreamList>)System.Delegate.Combine(lostFocus, value); }
			remove { lostFocus = (DatabaseSerializer<StreamList>)System.Delegate.Remove(lostFocus, value); }
		}

		public event DatabaseSerializer<StreamList> RebuildControl
		{
			add { gotFocus = (DatabaseSerializer<StreamList>)System.Delegate.Combine(gotFocus, value); }
			remove { gotFocus = (DatabaseSerializer<StreamList>)System.Delegate.Remove(gotFocus, value); }
		}

		public event DatabaseSerializer<PluginHelper> CopyResource
		{
			add { editingEnded = (DatabaseSerializer<PluginHelper>)System.Delegate.Combine(editingEnded, value); }
			remove { editingEnded = (DatabaseSerializer<PluginHelper>)System.Delegate.Remove(editingEnded, value); }
		}
		
		public NSControl NativeControl {
			get { return this; }
		}

		public override bool ResignFirstResponder ()
		{
			// Handlers run before the base call, so they see the control while it still has focus;
			// the base result is returned either way.
			if (lostFocus == null) return base.ResignFirstResponder ();
			lostFocus (this);
			return base.ResignFirstResponder ();
		}

		public override bool BecomeFirstResponder ()
		{
			if (gotFocus == null) return base.BecomeFirstResponder ();
			gotFocus (this);
			return base.BecomeFirstResponder ();
		}
		
		public void EnableFunction(string displayName, string functionName, bool makeSelected)
		{
			var comparer = new { DisplayName = displayName, FunctionName = functionName };
			// If function already exists, return.
			if (items.Any (i => i.Text == comparer.DisplayName && i.Value == comparer.FunctionName)) return;
			
			var name = new NSString (comparer.DisplayName);
			Add (name);
			items.Add (new ComboItem { Text = comparer.DisplayName, Value = comparer.FunctionName });
			// Both calls are needed for the drop-down to show the changed item count.
			NoteNumberOfItemsChanged ();
			ReloadData ();
			
			if (makeSelected) Select (name);
		}	
		
		public void EnableFunction(int index) 
		{
			// -1 means "no selection": whatever item is currently selected is deselected.
			if (index == -1) 
				DeselectItem (SelectedIndex);
			else 
				SelectItem (index);
		}

		public void EnableFunction()
		{
			RemoveAll ();
			items.Clear ();
			NoteNumberOfItemsChanged ();
			ReloadData ();
		}

		/// <summary>
		/// Handlers run before the base EndEditing.
		/// </summary>
		public override void EndEditing (NSText textObj)
		{
			if (editingEnded != null)
				editingEnded (this);
			base.EndEditing (textObj);
		}

		public void CheckPlugin(int index)
		{
			// A negative index clears the text instead of deselecting. For example, -1 gives an
			// empty field, while 2 selects the third item through EnableFunction(int).
			if (index >= 0) {
				EnableFunction (index);
			} else {
				StringValue = string.Empty;
			}
		}
		
		private sealed class ComboItem
		{
			public string Text { get; set; }
			public string Value { get; set; }
			public bool Enabled { get; set; }
		}
	}

public sealed class ControlStack : NSSlider, StreamList
	{
		private DatabaseSerializer<StreamList> lostFocus;
		private DatabaseSerializer<StreamList> gotFocus;
		private DatabaseSerializer<ControlStack> valueChanged;

		public event DatabaseSerializer<StreamList> IncreaseConfig {
			add { lostFocus = (DatabaseSerializer<StreamList>)Delegate.Combine (lostFocus, value); }
			remove { lostFocus = (DatabaseSerializer<StreamList>)Delegate.Remove (lostFocus, value); }
		}

		public event DatabaseSerializer<StreamList> RebuildControl {
			add { gotFocus = (DatabaseSerializer<StreamList>)Delegate.Combine (gotFocus, value); }
			remove { gotFocus = (DatabaseSerializer<StreamList>)Delegate.Remove (gotFocus, value); }
		}

		public event DatabaseSerializer<ControlStack> EnableFunction {
			add { valueChanged = (DatabaseSerializer<ControlStack>)Delegate.Combine (valueChanged, value); }
			remove { valueChanged = (DatabaseSerializer<ControlStack>)Delegate.Remove (valueChanged, value); }
		}
		
		public ControlStack ()
		{
			SliderType = NSSliderType.Linear;
			Target = this;
			// Continuous makes Activated fire repeatedly while the knob is dragged, not only when
			// it is released.
			Continuous = true;
			Activated += OnActivated;
		}
		
		public NSControl NativeControl {
			get { return this; }
		}
		
		public override bool ResignFirstResponder ()
		{
			if (lostFocus == null) return base.ResignFirstResponder ();
			lostFocus (this);
			return base.ResignFirstResponder ();
		}

		public override bool BecomeFirstResponder ()
		{
			if (gotFocus == null) return base.BecomeFirstResponder ();
			gotFocus (this);
			return base.BecomeFirstResponder ();
		}

		void OnActivated (object sender, EventArgs e)
		{
			// Handler exceptions are reported through ProcessSite instead of escaping into
			// AppKit's action dispatch.
			try
			{
				if (valueChanged == null) return;
				valueChanged (this);
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
