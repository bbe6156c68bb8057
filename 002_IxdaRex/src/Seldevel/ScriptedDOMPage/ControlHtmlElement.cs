/*
 * Wraps an AngleSharp HTML element as a control that gets a number from a shared counter, copies
 * non-empty inline width and height into attributes, and watches the element with a
 * MutationObserver plus focus, blur and click listeners. DOM callbacks do not raise the control's
 * events themselves; they pass a lambda to the delegate given at construction, and that delegate
 * decides where and when subscribers run. Each mutation batch is routed the same way, then every
 * record goes to the virtual ProcessMutation, which subclasses can extend. Position and size
 * setters raise their events only when the new value differs.
 */
using System;
using AngleSharp.Dom.Html;
using AngleSharp.Dom;
using IxdaRex;

namespace Seldevel.ScriptedDOMPage
{
	public class ControlHtmlElement
	{
		/// <summary>
		/// Pre-incremented in every constructor and never reset, so the first control gets 1, the
		/// second 2, and so on.
		/// </summary>
		private static int nextControlIdent = 0;
		protected MutationObserver _mutationObserver;
		protected NetworkResolver _invokeOnUIThread;

		public ControlHtmlElement (IHtmlElement htmlElement, NetworkResolver invokeOnUIThread)
		{
			HtmlElement = htmlElement;
			_invokeOnUIThread = invokeOnUIThread;
			LiteHtmlTagIdent = ++nextControlIdent;
			AspectSite.SetButtonId (htmlElement, LiteHtmlTagIdent);
			// The null-conditional skips the copy when Style is null as well as when the width is
			// empty.
			if (!string.IsNullOrEmpty (htmlElement.Style?.Width))
				htmlElement.SetAttribute (BuilderResolver.IncreaseConfig(77393), htmlElement.Style.Width);
			
			if (!string.IsNullOrEmpty (htmlElement.Style?.Height))
				htmlElement.SetAttribute (BuilderResolver.IncreaseConfig(77404), htmlElement.Style.Height);

			_mutationObserver = new MutationObserver (MutationCallback);
			bool? observeOption = null;
			// observeOption is passed by ref three times; its value after the first call becomes
			// characterData, after the second attributeOldValue, and after the third it is passed
			// directly.
			DeviceAttribute.IncreaseConfig (ref observeOption);
			bool? characterData = observeOption;
			DeviceAttribute.IncreaseConfig (ref observeOption);
			bool? attributeOldValue = observeOption;
			DeviceAttribute.IncreaseConfig (ref observeOption);
			// The first three flags turn on child-list, subtree and attribute observation, so
			// changes anywhere under the element arrive in MutationCallback.
			_mutationObserver.Connect (htmlElement, true, true
				, true
				, characterData
				, attributeOldValue
				, observeOption
				, SelectionSite.managerMap);

			// Focus and blur listeners use capture (true), so they also see the events of
			// descendants; the click listener does not.
			htmlElement.AddEventListener (BuilderResolver.IncreaseConfig(81900), FocusHandler, true);
			htmlElement.AddEventListener (BuilderResolver.IncreaseConfig(81911), BlurHandler, true);
			htmlElement.AddEventListener (BuilderResolver.IncreaseConfig(81920), ClickHandler, false);
		}

		public IHtmlElement HtmlElement { get; protected set; }
		public int LiteHtmlTagIdent { get; set;}
		public LiteHtmlSharp.Container LiteHtmlContainer { get; set;}

		private ControlElementPosition _renderedPosition;
		public event Action<ControlHtmlElement, ControlElementPosition> RenderedPositionChanged;

		private ControlElementSize _size = new ControlElementSize (0, 0);
		public event Action<ControlHtmlElement, ControlElementSize> SizeChanged;

		public event Action<ControlHtmlElement> IsDisabledStateChanged;

		public event Action<ControlHtmlElement> LostFocus;
		public event Action<ControlHtmlElement> GainedFocus;

		public event Action<ControlHtmlElement> Clicked;
		public event Action<ControlHtmlElement> Changed;
		public event Action<ControlHtmlElement> RemovedFromDom;
		public event Action<ControlHtmlElement, IHtmlElement, string> AttributeChanged;
		/// <summary>
		/// Outside code cannot invoke an event directly, so this method lets it raise
		/// AttributeChanged.
		/// </summary>
		public void DoAttributeChanged(ControlHtmlElement control, IHtmlElement elem, string attribute)
		{
			AttributeChanged?.Invoke (control, elem, attribute);
		}

		public virtual string Type => BuilderResolver.IncreaseConfig(81821);

		public void SubscribeChange(Action<ControlHtmlElement> callback) {
			Changed += callback;
		}

		public void SubscribeLostFocus(Action<ControlHtmlElement> callback) {
			LostFocus += callback;
		}

		public string ID { get { return HtmlElement.Id; } }

		public string OnClickExpression {
			get { return HtmlElement.GetAttribute(BuilderResolver.IncreaseConfig(81830)); }
			set { HtmlElement.SetAttribute (BuilderResolver.IncreaseConfig(81830), value); } 
		}
		public string OnChangeExpression {
			get { return HtmlElement.GetAttribute(BuilderResolver.IncreaseConfig(81845)); }
			set { HtmlElement.SetAttribute (BuilderResolver.IncreaseConfig(81845), value); } 
		}

		public bool IsDisabled {
			get { return HtmlElement.HasAttribute(BuilderResolver.IncreaseConfig(81862)); }
			// Comparing first avoids a redundant DOM write and the mutation record it would
			// produce; enabling sets the attribute's value to its own name.
			set { if (IsDisabled != value) {
					if (value)
						HtmlElement.SetAttribute(BuilderResolver.IncreaseConfig(81862), BuilderResolver.IncreaseConfig(81862));
					else
						HtmlElement.RemoveAttribute (BuilderResolver.IncreaseConfig(81862));			
				}
			}
		}

		public ControlElementPosition RenderedPosition {
			get { return _renderedPosition; }
			set {if (_renderedPosition != value) {
					_renderedPosition = value;
					RenderedPositionChanged?.Invoke(this, value);
				}
			}
		}
		public ControlElementSize Size {
			get { return _size; }
			set { if (_size != value){
					_size = value; 	SizeChanged?.Invoke(this, _size);
				}
			}
		}

		public void TriggerRemovedFromDom() {
			RemovedFromDom?.Invoke (this);
		}

		private void FocusHandler(object sender, AngleSharp.Dom.Events.Event e) {
			// The event is raised only when the injected delegate runs the lambda, not inside the
			// DOM dispatch.
			_invokeOnUIThread(() => GainedFocus?.Invoke (this));
		}
		private void BlurHandler(object sender, AngleSharp.Dom.Events.Event e) {
			_invokeOnUIThread(() => LostFocus?.Invoke (this));
		}
		private void ClickHandler(object sender, AngleSharp.Dom.Events.Event e) {
			_invokeOnUIThread(() => Clicked?.Invoke(this));
		}
		protected void RaiseChanged() {
			// "coz we know that Change event doesn't change Dom
			// we can use raise handler right away
			Changed?.Invoke(this);
		}

		private void MutationCallback(IMutationRecord[] records, MutationObserver observer) {
			_invokeOnUIThread(() => MutationProcessor(records, observer));
		}
		private void MutationProcessor(IMutationRecord[] records, MutationObserver observer) {
			foreach (var record in records) {
				ProcessMutation (record);
			}
		}
		/// <summary>
		/// After DoFocus the handler is called directly with a null event, so GainedFocus goes
		/// through the delegate on every call to this method.
		/// </summary>
		public void Focus() {
			HtmlElement.DoFocus();
			FocusHandler(this, null);
		}
		public void Blur() {
			HtmlElement.DoBlur();
			BlurHandler(this, null);
		}
		protected virtual void ProcessMutation(IMutationRecord record) {
			// Reacts only when the record's type and attribute name match the strings used here
			// and in IsDisabled, so IsDisabledStateChanged follows any write to that attribute,
			// including writes from IsDisabled.
			if (record.Type == BuilderResolver.IncreaseConfig(81879)) {
				var attributeName = record.AttributeName;
				if (attributeName != null && attributeName == BuilderResolver.IncreaseConfig(81862))
					IsDisabledStateChanged?.Invoke (this);
			}
		}
	}
}
