/*
 * Wraps AngleSharp select, checkbox, radio, button and range elements as ControlHtmlElement
 * subclasses whose state lives in DOM attributes such as selected, checked, value, min and max.
 * Setters first compare against the current attribute-derived value, so writing an unchanged value
 * changes nothing and fires no event. Each class overrides ProcessMutation, calls the base handler
 * first, and then turns matching mutation records into its own typed events. All constructors
 * except the range one reject elements of the wrong kind with an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom.Html;
using AngleSharp.Dom;

namespace Seldevel.ScriptedDOMPage
{
	public class SelectControlHtmlElement : ControlHtmlElement
	{
		/// <summary>
		/// Starts at int.MaxValue, which no option index can equal, so the first
		/// CheckOptionsChanged always raises SelectedIndexChanged.
		/// </summary>
		private int _lastSelectedIndexChange = int.MaxValue;
		/// <summary>
		/// Snapshot from the last dirty CheckOptionsChanged; it starts empty, so a first read that
		/// finds any options counts as a change.
		/// </summary>
		private List<SelectOption> _lastOptions = new List<SelectOption> ();

		public SelectControlHtmlElement (IHtmlElement htmlElement, IxdaRex.NetworkResolver invokeOnUIThread) : base (htmlElement, invokeOnUIThread)
		{
			// Rejects anything that is not a select element, so the HtmlElement cast below cannot
			// fail.
			if ((htmlElement as IHtmlSelectElement) == null)
				throw new ArgumentException ("builder");
		}

		public new IHtmlSelectElement HtmlElement {
			get {
				return (IHtmlSelectElement)base.HtmlElement;
			}
		}

		public event Action<SelectControlHtmlElement> OptionsChanged = delegate { };
		public event Action<SelectControlHtmlElement> SelectedIndexChanged = delegate { };
		public event Action<SelectControlHtmlElement, string> TextChanged = delegate { };

		public List<SelectOption> GetOptions ()
		{
			// Each option becomes a flat record: whether it has a value attribute, its text,
			// whether it carries the selected attribute, and the value attribute.
			return (HtmlElement.Options.Select (o => new SelectOption (o.HasAttribute ("value"), o.Text, o.HasAttribute ("selected"), o.GetAttribute ("value")))).ToList<SelectOption> ();
		}

		public int OptionCount {
			get {
				return HtmlElement.Options.Length;
			}
		}

		public bool IsEditable {
			get {
				// Editability is just the presence of the contenteditable attribute; the setter
				// touches the DOM only when the state actually differs.
				return HtmlElement.HasAttribute ("contenteditable");
			}

			set {
				if (IsEditable != value) {
					if (value) {
						HtmlElement.SetAttribute ("contenteditable", "contenteditable");
					} else {
						HtmlElement.RemoveAttribute ("contenteditable");
					}
				}
			}
		}

		public void SubscribeSelectedIndexChange (Action<ControlHtmlElement> callback)
		{
			// The callback is wrapped in a new lambda and no reference is kept, so this
			// subscription cannot be removed later.
			SelectedIndexChanged += c => callback (c);
		}

		private void CheckOptionsChanged ()
		{
			// Rebuilds the option list, compares it to the snapshot, then compares the selected
			// index, and raises events only for the parts that moved.
			var newOptions = GetOptions ();
			var optionsDirty = false;

			// Early out for quick check of count (cheap)
			if (newOptions.Count () != _lastOptions.Count ()) {
				optionsDirty = true;
			} else {
				// compare all previous/current options
				for (var i = 0; i < newOptions.Count (); i++) {
					// Compares option by option with AreSame and stops at the first difference.
					if (!newOptions [i].AreSame (_lastOptions [i])) {
						optionsDirty = true;
						break;
					}
				}
			}

			// Handle if any change to options
			if (optionsDirty) {
				// The snapshot is replaced only when something differs, so later calls compare
				// against the last reported state.
				_lastOptions = newOptions;
				OptionsChanged (this);
			}

			// Handle potential index change
			var newSelectedIndex = SelectedOptionIndex;
			if (_lastSelectedIndexChange != newSelectedIndex) {
				_lastSelectedIndexChange = newSelectedIndex;
				SelectedIndexChanged (this);
				// Reuses the dirty flag so a pure index change also reaches RaiseChanged; e.g.
				// same options with selection moving from 0 to 2 fires SelectedIndexChanged and
				// RaiseChanged, but not OptionsChanged.
				optionsDirty = true;
			}

			// Raise any changes
			if (optionsDirty) {
				RaiseChanged ();
			}
		}

		public string SelectionOptionValue {
			get {
				// Returns the first option that carries the selected attribute, or null when no
				// option carries it.
				var o = HtmlElement.Options.FirstOrDefault (op => op.HasAttribute ("selected"));
				return o == null ? null : o.Value;
			}
		}

		public string Text {
			get {
				// Reads the value attribute of the select element itself, not that of an option.
				if (HtmlElement != null)
					return HtmlElement.GetAttribute ("value");
				return string.Empty;
			}

			set {
				if (Text != value) {
					if (HtmlElement != null)
						HtmlElement.SetAttribute ("value", value);
					// TextChanged and RaiseChanged fire only after the attribute has been written.
					TextChanged (this, value);
					RaiseChanged ();
				}
			}
		}

		public int SelectedOptionIndex {
			get {
				// Returns -1 when no option has the selected attribute; when several have it, the
				// first one wins.
				return HtmlElement.Options.ToList ().FindIndex (o => o.HasAttribute ("selected"));
			}

			set {
				if (SelectedOptionIndex != value) {
					// Sets selected on the target option and strips it from all others; e.g.
					// setting 5 with three options removes it everywhere, and the getter then
					// returns -1, yet the events still fire.
					for (var i = 0; i < HtmlElement.Options.Count(); i++) {
						if (i == value)
							HtmlElement.Options.ElementAt (i).SetAttribute ("selected", "selected");
						else
							HtmlElement.Options.ElementAt (i).RemoveAttribute ("selected");
					}

					SelectedIndexChanged (this);
					RaiseChanged ();
				}
			}
		}

		public override string Type {
			get {
				return "select";
			}
		}

		protected override void ProcessMutation (IMutationRecord record)
		{
			base.ProcessMutation (record);
			// Records for the selected attribute, in any letter case, stop here after base
			// processing, so only childList, value and contenteditable records reach
			// CheckOptionsChanged.
			if (record.AttributeName?.ToLower () == "selected")
				return;
			if (record.Type == "childList" || record.AttributeName == "selected" || record.AttributeName == "value") {
				CheckOptionsChanged ();
			}
			if (record.AttributeName?.ToLower () == "contenteditable") {
				CheckOptionsChanged ();
			}
		}
	}

	public class CheckableControlHtmlElement : ControlHtmlElement
	{
		public event Action<CheckableControlHtmlElement> IsCheckedStateChanged = delegate { };

		public CheckableControlHtmlElement (IHtmlInputElement htmlElement, IxdaRex.NetworkResolver invokeOnUIThread) : base (htmlElement, invokeOnUIThread)
		{
			// Accepts only checkbox or radio inputs; RadioControlHtmlElement narrows this further.
			if (htmlElement.Type != "checkbox" && htmlElement.Type != "radio")
				throw new ArgumentException ("builder");
		}

		public new IHtmlInputElement HtmlElement {
			get {
				return (IHtmlInputElement)base.HtmlElement;
			}
		}

		public bool IsChecked {
			get {
				// Checked state is the presence of the checked attribute, not a live DOM property.
				return HtmlElement.HasAttribute ("checked");
			}

			set {
				if (IsChecked != value) {
					if (value) {
						HtmlElement.SetAttribute ("checked", "checked");
					} else {
						HtmlElement.RemoveAttribute ("checked");
					}
					IsCheckedStateChanged (this);
					RaiseChanged ();
				}
			}
		}

		public override string Type {
			get {
				// Reported as checkbox even for radio inputs unless the radio subclass overrides
				// it.
				return "checkbox";
			}
		}

		protected override void ProcessMutation (IMutationRecord record)
		{
			base.ProcessMutation (record);
			if (record.Type == "childList") {
				switch (record.AttributeName) {
				case "checked":
					IsCheckedStateChanged (this);
					RaiseChanged ();
					break;
				}
			}
		}
	}

	public class RadioControlHtmlElement : CheckableControlHtmlElement
	{
		public RadioControlHtmlElement (IHtmlInputElement htmlElement, IxdaRex.NetworkResolver invokeOnUIThread) : base (htmlElement, invokeOnUIThread)
		{
			// Runs after the base check, narrowing it so that only radio inputs pass.
			if (htmlElement.Type != "radio")
				throw new ArgumentException ("builder");
		}

		public new IHtmlInputElement HtmlElement {
			get {
				return base.HtmlElement;
			}
		}

		public string GroupName {
			get {
				return HtmlElement.Name;
			}

			// Writes the input's name directly and raises no event.
			set {
				if (GroupName != value) {
					HtmlElement.Name = value;
				}
			}
		}

		public override string Type {
			get {
				return "radio";
			}
		}
	}

	public class ButtonControlHtmlElement : ControlHtmlElement
	{
		public event Action<ControlHtmlElement, string> ValueChanged = delegate { };

		public ButtonControlHtmlElement (IHtmlElement htmlElement, IxdaRex.NetworkResolver invokeOnUIThread) : base (htmlElement, invokeOnUIThread)
		{
			// Accepts any button element, or an input element whose type is button; every other
			// element throws.
			if (((htmlElement as IHtmlInputElement) == null && (htmlElement as IHtmlButtonElement) == null) || ((htmlElement as IHtmlInputElement) != null && (htmlElement as IHtmlInputElement).Type != "button"))
				throw new ArgumentException ("builder");
		}

		private IHtmlButtonElement AsButtonElement {
			get {
				// At most one of AsButtonElement and AsInputElement is non-null, as fixed by the
				// constructor check.
				return ((HtmlElement as IHtmlButtonElement) != null) ? HtmlElement as IHtmlButtonElement : null;
			}
		}

		private IHtmlInputElement AsInputElement {
			get {
				return ((HtmlElement as IHtmlInputElement) != null) ? HtmlElement as IHtmlInputElement : null;
			}
		}

		public string Value {
			get {
				// Inputs use the value attribute; buttons use a non-empty value attribute, else
				// their text, e.g. <button>OK</button> yields OK while <button
				// value="x">OK</button> yields x.
				if (AsInputElement != null)
					return AsInputElement.GetAttribute ("value");
				if (!string.IsNullOrEmpty (AsButtonElement.GetAttribute ("value")))
					return AsButtonElement.GetAttribute ("value");
				return AsButtonElement.TextContent;
			}
			set {
				// Writes back to the same place the getter read from; only ValueChanged fires, not
				// RaiseChanged.
				if (Value != value) {
					if (AsInputElement != null)
						AsInputElement.SetAttribute ("value", value);
					else if (!string.IsNullOrEmpty (AsButtonElement.GetAttribute ("value")))
						AsButtonElement.SetAttribute ("value", value);
					else
						AsButtonElement.TextContent = value;
					ValueChanged (this, value);
				}
			}
		}

		public override string Type {
			get {
				return "button";
			}
		}

		public void Click ()
		{
			if (AsInputElement != null)
				AsInputElement.DoClick ();
			if (AsButtonElement != null)
				AsButtonElement.DoClick ();
		}

		protected override void ProcessMutation (IMutationRecord record)
		{
			base.ProcessMutation (record);
			// characterData records cover text edits inside a button and re-read Value so that
			// listeners receive the new text.
			if (record.Type == "childList" && record.AttributeName == "value")
				ValueChanged (this, Value);
			else if (record.Type == "characterData")
				ValueChanged (this, Value);
		}
	}

	public class RangeControlHtmlElement : ControlHtmlElement
	{
		/// <summary>
		/// These are public delegate fields, not events: assigning one replaces its handler, and
		/// the no-op defaults keep invocation from failing unless a caller assigns null.
		/// </summary>
		public Action<RangeControlHtmlElement, float> MinChanged = (a, b) => { };
		public Action<RangeControlHtmlElement, float> MaxChanged = (a, b) => { };
		public Action<RangeControlHtmlElement, float> StepChanged = (a, b) => { };
		public Action<RangeControlHtmlElement, float> ValueChanged = (a, b) => { };

		public RangeControlHtmlElement (IHtmlInputElement htmlElement, IxdaRex.NetworkResolver invokeOnUIThread) : base (htmlElement, invokeOnUIThread)
		{
		}

		public new IHtmlInputElement HtmlElement {
			get {
				return (IHtmlInputElement)base.HtmlElement;
			}
		}

		public float Min {
			get {
				// float.Parse throws when the attribute is missing or not numeric; invariant
				// culture makes "0.5" parse as 0.5 in any locale.
				return float.Parse (HtmlElement.GetAttribute ("min"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}

			set {
				if (Min != value) {
					// Writes with invariant culture so the getter can parse it back; the setter
					// raises no event itself.
					HtmlElement.SetAttribute ("min", value.ToString (System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public float Max {
			get {
				return float.Parse (HtmlElement.GetAttribute ("max"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}

			set {
				if (Max != value) {
					HtmlElement.SetAttribute ("max", value.ToString (System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public float Step {
			get {
				return float.Parse (HtmlElement.GetAttribute ("step"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}

			set {
				if (Step != value) {
					HtmlElement.SetAttribute ("step", value.ToString (System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public float Value {
			get {
				return float.Parse (HtmlElement.GetAttribute ("value"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			}

			set {
				if (Value != value) {
					HtmlElement.SetAttribute ("value", value.ToString (System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public override string Type {
			get {
				return "range";
			}
		}

		protected override void ProcessMutation (IMutationRecord record)
		{
			base.ProcessMutation (record);

			// Maps the record's attribute name to the matching delegate and passes it the freshly
			// parsed value.
			if (record.Type == "childList") {
				switch (record.AttributeName) {
				case "min":
					MinChanged (this, Min);
					break;
				case "max":
					MaxChanged (this, Max);
					break;
				case "step":
					StepChanged (this, Step);
					break;
				case "value":
					ValueChanged (this, Value);
					break;
				}
			}
		}
	}
}
