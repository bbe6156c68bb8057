/*
 * Shows an HTML page rendered by LiteHtml inside a Cocoa scroll view and places native AppKit
 * controls over the form elements that the script host reports. The constructor connects the
 * container's callbacks (CSS, images, anchor clicks, re-render requests, document size) and the
 * scroll view's notifications, so the renderer's viewport follows the visible region. When the
 * script host raises ControlAdded, OnControlAdded finds the element's kind and the matching
 * CreateNativeControl overload builds a control. AttachControl then records that control in three
 * lookup maps and ties it to the element's position, size, focus, disabled state and title, and
 * each overload syncs values both ways. CSS, images and, by default, scripts are read through the
 * PaneList passed in.
 */
using System;
using System.Collections.Generic;
using AngleSharp.Dom.Html;
using AppKit;
using CoreGraphics;
using Foundation;
using LiteHtmlSharp;
using LiteHtmlSharp.CoreGraphics;
using LiteHtmlSharp.Mac;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex {
	public sealed class Method : PageStream {
		private readonly ActivatorAttribute scriptHost;
		private readonly LiteHtmlNSView htmlView;
		private readonly NSScrollView scrollView;
		private readonly ConditionSettings radioGroups;
		private readonly PaneList paneList;

		/// <summary>
		/// These three maps are filled together by AttachControl. They are keyed by LiteHtml tag
		/// id, by native control and by element, and each entry overwrites any earlier one with the
		/// same key.
		/// </summary>
		private readonly Dictionary<int, StreamList> controlsByTagId = new Dictionary<int, StreamList>();
		private readonly Dictionary<StreamList, ControlHtmlElement> elementsByControl = new Dictionary<StreamList, ControlHtmlElement>();
		private readonly Dictionary<ControlHtmlElement, StreamList> controlsByElement = new Dictionary<ControlHtmlElement, StreamList>();

		/// <summary>
		/// Creates a page that renders the specified HTML source inside the given scroll view.
		/// </summary>
		/// <param name="scrollView">The scroll view that hosts the rendered page.</param>
		/// <param name="paneList">The source of the page's resources.</param>
		/// <param name="htmlSource">The HTML source of the page.</param>
		public Method(NSScrollView scrollView, PaneList paneList, string htmlSource) {
			this.paneList = paneList;
			this.scrollView = scrollView;
			// The view starts at the scroll view's visible content size, and OnDocumentSizeKnown
			// later resizes it to the laid-out document height.
			htmlView = new LiteHtmlNSView(new CGRect(new CGPoint(), scrollView.ContentSize), htmlSource);
			htmlView.LiteHtmlContainer.ImportCssCallback = ImportCss;
			htmlView.LiteHtmlContainer.LoadImageCallback = LoadImage;
			htmlView.LiteHtmlContainer.DocumentSizeKnown += OnDocumentSizeKnown;
			htmlView.LiteHtmlContainer.AnchorClicked += OnAnchorClicked;
			htmlView.LiteHtmlContainer.RenderHtmlRequested += OnRenderHtmlRequested;

			scrollView.DocumentView = htmlView;
			scrollView.AutohidesScrollers = true;
			scrollView.HasHorizontalScroller = true;
			scrollView.HasVerticalScroller = true;
			// Without this flag the BoundsChangedNotification observed below is never posted, so
			// scrolling would not move the renderer's viewport.
			scrollView.ContentView.PostsBoundsChangedNotifications = true;

			// A bounds change on the content view means a scroll, and a frame change on the scroll
			// view means a resize. Both handlers recompute the viewport the same way.
			NSNotificationCenter.DefaultCenter.AddObserver(NSView.BoundsChangedNotification, OnBoundsChanged, scrollView.ContentView);
			NSNotificationCenter.DefaultCenter.AddObserver(NSView.FrameChangedNotification, OnFrameChanged, scrollView);

			// The script host gets the same LiteHtml container the view draws from, plus a
			// resolver given the main-thread invoker of ComponentEditor.Instance as a delegate.
			scriptHost = new ActivatorAttribute(htmlView.LiteHtmlContainer, new NetworkResolver(((NSObject)ComponentEditor.Instance).InvokeOnMainThread));
			scriptHost.GetScriptSource = LoadScriptSource;
			scriptHost.ControlAdded += OnControlAdded;
			scriptHost.DocumentLoaded += OnScriptEvent;
			// CreateNativeControl for radio elements reads this field, so it must be set before
			// any ControlAdded event arrives.
			radioGroups = new ConditionSettings();
		}

		/// <summary>
		/// Setting this replaces LoadScriptSource, so script URLs no longer go through paneList.
		/// </summary>
		public MemoryConverter ScriptSourceProvider {
			get { return scriptHost.GetScriptSource; }
			set { scriptHost.GetScriptSource = value; }
		}

		/// <summary>
		/// Takes the first subview of the HTML view that accepts first responder and makes it first
		/// responder from a 1 ms scheduled timer, so the change runs on a later run-loop pass. If
		/// no subview qualifies, nothing happens.
		/// </summary>
		public void CopyResource() {
			var firstResponder = System.Linq.Enumerable.FirstOrDefault(htmlView.Subviews, view => view.AcceptsFirstResponder());
			if (firstResponder != null) {
				NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(1), timer => firstResponder.BecomeFirstResponder());
			}
		}

		public ProjectInfo JSEngine {
			get { return scriptHost.JSEngine; }
			set { scriptHost.JSEngine = value; }
		}

		public LiteHtmlSharp.Container LiteHtmlContainer {
			get { return scriptHost.LiteHtmlContainer; }
		}

		public void IncreaseConfig() {
			scriptHost.IncreaseConfig();
		}
		public void RebuildControl(string document) {
			scriptHost.RebuildControl(document);
		}

		/// <summary>
		/// A re-render request from the script side reloads the whole given HTML into the view.
		/// </summary>
		private void OnRenderHtmlRequested(string html) {
			htmlView.LoadHtml(html);
		}

		/// <summary>
		/// The width follows the visible width and the height comes from the document, so only
		/// vertical scrolling reflects document length. The viewport is reset before
		/// scriptHost.dwu() runs.
		/// </summary>
		private void OnDocumentSizeKnown(CGSize size) {
			htmlView.SetFrameSize(new CGSize(scrollView.ContentView.Bounds.Width, size.Height));
			htmlView.SetViewport(new CGRect(scrollView.ContentView.Bounds.Location, scrollView.ContentView.Frame.Size));
			scriptHost.dwu();
		}

		/// <summary>
		/// The viewport origin is the scroll offset and its size is the visible frame; for example,
		/// scrolled 300 down in an 800x600 area, it gives (0, 300, 800, 600).
		/// </summary>
		private void OnFrameChanged(NSNotification obj) {
			htmlView.SetViewport(new CGRect(scrollView.ContentView.Bounds.Location, scrollView.ContentView.Frame.Size));
		}

		private void OnBoundsChanged(NSNotification obj) {
			htmlView.SetViewport(new CGRect(scrollView.ContentView.Bounds.Location, scrollView.ContentView.Frame.Size));
		}

		/// <summary>
		/// Only the clicked URL is lowercased before the prefix test. URLs that do not start with
		/// the prefix are ignored, and matching ones are handed to NSWorkspace.
		/// </summary>
		private void OnAnchorClicked(string url) {
			if (url.ToLowerInvariant().StartsWith(BuilderResolver.IncreaseConfig(4623)))
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		/// <summary>
		/// Reads the resource stream for src, decodes it as an NSImage and converts the full image
		/// rectangle to a CGImage. The returned Size is the NSImage size, not the pixel size.
		/// </summary>
		private ImageHolder LoadImage(string src) {
			var image = new NSImage(NSData.FromStream(paneList.GetResourceStream(src)));
			var imageRect = new CGRect(new CGPoint(0, 0), image.Size);
			var cgImage = image.AsCGImage(ref imageRect, null, EmulatorFactory.managerMap);
			return new ImageHolder {
				Image = cgImage,
				Size = image.Size,
			};
		}

		/// <summary>
		/// Each typed lookup is tried in turn and the first non-null result decides which overload
		/// runs, so order matters when an element matches several. An element that matches none
		/// gets no native control.
		/// </summary>
		private void OnControlAdded(ControlHtmlElement controlHtmlElement) {
			if (ReferenceSettings.IncreaseConfig(controlHtmlElement) != null)
				CreateNativeControl(ReferenceSettings.IncreaseConfig(controlHtmlElement));
			else if (EmulatorDictionary.IncreaseConfig(controlHtmlElement) != null)
				CreateNativeControl(EmulatorDictionary.IncreaseConfig(controlHtmlElement));
			else if (ComponentLayout.IncreaseConfig(controlHtmlElement) != null)
				CreateNativeControl(ComponentLayout.IncreaseConfig(controlHtmlElement));
			else if (PageTable.IncreaseConfig(controlHtmlElement) != null)
				CreateNativeControl(PageTable.IncreaseConfig(controlHtmlElement));
			else if (PartitionStream.IncreaseConfig(controlHtmlElement) != null)
				CreateNativeControl(PartitionStream.IncreaseConfig(controlHtmlElement));
			else if (PaneTree.IncreaseConfig(controlHtmlElement) != null)
				CreateNativeControl(PaneTree.IncreaseConfig(controlHtmlElement));
		}

		private void AttachControl(StreamList nativeControl, ControlHtmlElement controlHtmlElement) {
			controlsByTagId[controlHtmlElement.LiteHtmlTagIdent] = nativeControl;
			elementsByControl[nativeControl] = controlHtmlElement;
			controlsByElement[controlHtmlElement] = nativeControl;
			htmlView.AddSubview(nativeControl.NativeControl);

			// Position changes from layout move the native control so it stays over its element.
			controlHtmlElement.RenderedPositionChanged += (element, position) => GroupConverter.IncreaseConfig(nativeControl, position.X, position.Y);
			controlHtmlElement.SizeChanged += (element, size) => {
				// A width of zero or less calls the height-only overload instead of setting both
				// dimensions.
				if (size.Width > 0)
					GroupConverter.RebuildControl(nativeControl, size.Width, size.Height);
				else
					GroupConverter.RebuildControl(nativeControl, size.Height);
			};

			// When the native control asks to focus its element, Focus raises GainedFocus. This
			// flag stops that handler from calling MakeFirstResponder back on the control, and the
			// finally resets it even if Focus throws.
			bool focusHack = false;
			controlHtmlElement.GainedFocus += element => {
				if (!focusHack) nativeControl.NativeControl.Window.MakeFirstResponder(nativeControl.NativeControl);
			};
			controlHtmlElement.IsDisabledStateChanged += element => nativeControl.NativeControl.Enabled = !element.IsDisabled;
			// Throws if the element was never registered. Otherwise it removes the native view and
			// the tag-id entry.
			controlHtmlElement.RemovedFromDom += element => {
				StreamList control;
				if (!controlsByElement.TryGetValue(element, out control)) throw new Exception(BuilderResolver.IncreaseConfig(12198));
				control.NativeControl.RemoveFromSuperview();
				controlsByTagId.Remove(controlHtmlElement.LiteHtmlTagIdent);
			};
			nativeControl.RebuildControl += control => {
				focusHack = true;
				try {
					controlHtmlElement.Focus();
				} finally {
					focusHack = false;
				}
			};
			// This control event blurs the HTML element.
			nativeControl.IncreaseConfig += control => controlHtmlElement.Blur();

			// The initial sync covers size, enabled state and title. An empty or null title falls
			// back to MethodEditor.managerMap, and the handler below repeats that rule when the
			// matching attribute changes.
			GroupConverter.RebuildControl(nativeControl, controlHtmlElement.Size.Width, controlHtmlElement.Size.Height);
			GroupConverter.IncreaseConfig(nativeControl, !controlHtmlElement.IsDisabled);
			GroupConverter.IncreaseConfig(nativeControl, string.IsNullOrEmpty(controlHtmlElement.HtmlElement.Title) ? MethodEditor.managerMap : controlHtmlElement.HtmlElement.Title);
			controlHtmlElement.AttributeChanged += (element, htmlElement, attributeName) => {
				if (RegistrySerializer.IncreaseConfig(attributeName, BuilderResolver.IncreaseConfig(12257)))
					GroupConverter.IncreaseConfig(nativeControl, string.IsNullOrEmpty(htmlElement.Title) ? MethodEditor.managerMap : htmlElement.Title);
			};
		}

		/// <summary>
		/// The InputType test chooses between two control types, and each writes its StringValue
		/// back to Text on the control's CopyResource event.
		/// </summary>
		private void CreateNativeControl(TextBoxControlHtmlElement textBoxControlHtmlElement) {
			if (RegistrySerializer.IncreaseConfig(textBoxControlHtmlElement.InputType, BuilderResolver.IncreaseConfig(12170))) {
				var textView = new AspectOptions();
				AttachControl(textView, textBoxControlHtmlElement);
				textBoxControlHtmlElement.TextChanged += (c, stringValue) => {
					// Writes only when the check on the current and new strings passes, and a null
					// text becomes an empty string.
					if (ToolbarDictionary.IncreaseConfig(textView.StringValue, stringValue))
						textView.StringValue = stringValue ?? string.Empty;
				};
				textView.CopyResource += sender => textBoxControlHtmlElement.Text = textView.StringValue;
			} else {
				// ComponentInfo is built with the inverse of IsTextArea.
				var textBox = new ComponentInfo(!textBoxControlHtmlElement.IsTextArea);
				AttachControl(textBox, textBoxControlHtmlElement);
				textBoxControlHtmlElement.TextChanged += (element, text) => textBox.StringValue = text ?? string.Empty;
				textBoxControlHtmlElement.PlaceHolderChanged += (element, text) => textBox.PlaceholderString = text ?? string.Empty;
				textBox.CopyResource += sender => textBoxControlHtmlElement.Text = textBox.StringValue;
				// Initial values are pushed after the handlers are hooked, and null text or
				// placeholder becomes empty.
				textBox.StringValue = textBoxControlHtmlElement.Text ?? string.Empty;
				textBox.PlaceholderString = textBoxControlHtmlElement.Placeholder ?? string.Empty;
			}
		}

		private void CreateNativeControl(RadioControlHtmlElement htmlElement) {
			// The group name goes to the control, and radioGroups registers it below.
			var radioButton = new FunctionLayout(htmlElement.GroupName);
			AttachControl(radioButton, htmlElement);
			htmlElement.IsCheckedStateChanged += element => radioButton.Checked = element.IsChecked;
			radioButton.EnableFunction += sender => htmlElement.IsChecked = radioButton.Checked;
			radioGroups.IncreaseConfig(radioButton);
			radioButton.Checked = htmlElement.IsChecked;
			((DomainSerializer)radioButton).EnableFunction = htmlElement.HtmlElement.GetAttribute(BuilderResolver.IncreaseConfig(12187));
			htmlElement.AttributeChanged += (element, html, attributeName) => {
				// One attribute name refreshes the control's value from the attribute. Another
				// copies the checked state from the HTML element to the wrapped element.
				if (RegistrySerializer.IncreaseConfig(attributeName, BuilderResolver.IncreaseConfig(12268))) ((DomainSerializer)radioButton).EnableFunction = html.GetAttribute(BuilderResolver.IncreaseConfig(12187));
				else if (RegistrySerializer.IncreaseConfig(attributeName, BuilderResolver.IncreaseConfig(12279))) ProjectQueue.IncreaseConfig(element).IsChecked = FileStream.IncreaseConfig(html).IsChecked;
			};
			ApplyDefaultFont(htmlElement, radioButton);
		}

		private void CreateNativeControl(CheckableControlHtmlElement htmlElement) {
			var checkBox = new ProcessConverter();
			AttachControl(checkBox, htmlElement);
			htmlElement.IsCheckedStateChanged += element => checkBox.Checked = element.IsChecked;
			checkBox.EnableFunction += sender => htmlElement.IsChecked = checkBox.Checked;
			checkBox.Checked = htmlElement.IsChecked;
			// A missing attribute becomes an empty value here.
			var value = htmlElement.HtmlElement.GetAttribute(BuilderResolver.IncreaseConfig(12187)) ?? string.Empty;
			((DomainSerializer)checkBox).EnableFunction = value;
			htmlElement.AttributeChanged += (element, html, attributeName) => {
				if (RegistrySerializer.IncreaseConfig(attributeName, BuilderResolver.IncreaseConfig(12268))) ((DomainSerializer)checkBox).EnableFunction = html.GetAttribute(BuilderResolver.IncreaseConfig(12187));
			};
			ApplyDefaultFont(htmlElement, checkBox);
		}

		private void CreateNativeControl(ButtonControlHtmlElement htmlElement) {
			var button = new ConfigAttribute();
			AttachControl(button, htmlElement);
			htmlElement.ValueChanged += (element, value) => button.Title = value;
			// A native press runs the element's Click, so script click handlers fire.
			button.EnableFunction += sender => htmlElement.Click();
			button.Title = htmlElement.Value;
		}

		private void CreateNativeControl(SelectControlHtmlElement htmlElement) {
			var comboBox = new PluginHelper();
			AttachControl(comboBox, htmlElement);
			// Adds each option with its text, value and selected flag, then applies the selected
			// index and the editable flag.
			Action updateOptions = () => {
				var options = htmlElement.GetOptions();
				foreach (var option in options)
					comboBox.EnableFunction(option.Text, option.Value, option.Selected);
				comboBox.CheckPlugin(htmlElement.SelectedOptionIndex);
				comboBox.Editable = htmlElement.IsEditable;
			};
			htmlElement.OptionsChanged += element => updateOptions();
			htmlElement.SelectedIndexChanged += element => { comboBox.EnableFunction(htmlElement.SelectedOptionIndex); };
			// The options are filled at creation only when some already exist. Later changes
			// arrive through OptionsChanged.
			if (htmlElement.OptionCount > 0) {
				updateOptions();
			}
			comboBox.SelectionChanged += (sender, args) => {
				try {
					// The native index is converted through DialogTable, and any exception is
					// reported to ProcessSite.Instance instead of escaping the selection event.
					htmlElement.SelectedOptionIndex = DialogTable.IncreaseConfig(comboBox.SelectedIndex);
				} catch (Exception e) {
					ProcessSite.Instance.IncreaseConfig(e);
				}
			};
			comboBox.CopyResource += sender => htmlElement.Text = comboBox.StringValue;
			htmlElement.TextChanged += (element, stringValue) => comboBox.StringValue = stringValue ?? string.Empty;
			comboBox.CheckPlugin(htmlElement.SelectedOptionIndex);
			comboBox.Editable = htmlElement.IsEditable;
			comboBox.StringValue = htmlElement.Text ?? string.Empty;
		}

		private void CreateNativeControl(RangeControlHtmlElement htmlElement) {
			var sliderControl = new ControlStack();
			AttachControl(sliderControl, htmlElement);
			htmlElement.ValueChanged += (element, value) => sliderControl.DoubleValue = value;
			htmlElement.MinChanged += (element, value) => sliderControl.MinValue = value;
			htmlElement.MaxChanged += (element, value) => sliderControl.MaxValue = value;
			// The HTML step maps to AltIncrementValue, on creation and on every StepChanged.
			htmlElement.StepChanged += (element, value) => sliderControl.AltIncrementValue = value;
			sliderControl.MinValue = htmlElement.Min;
			sliderControl.MaxValue = htmlElement.Max;
			sliderControl.AltIncrementValue = htmlElement.Step;
			sliderControl.DoubleValue = htmlElement.Value;
			sliderControl.TickMarkPosition = NSTickMarkPosition.Below;
			// The slider writes FloatValue back to the element, while values coming in from the
			// element are set as doubles.
			sliderControl.EnableFunction += sender => htmlElement.Value = sliderControl.FloatValue;
		}

		/// <summary>
		/// Takes the default font name, size and color from the element's container, converts the
		/// size through WindowLayout, and applies them to the control.
		/// </summary>
		private void ApplyDefaultFont(ControlHtmlElement htmlElement, DomainSerializer control) {
			var container = Connection.IncreaseConfig(htmlElement.LiteHtmlContainer);
			var fontSize = container.DefaultFontSize;
			var fontName = container.DefaultFontName;
			var color = container.DefaultFontColor;

			control.Font = NSFont.FromFontName(fontName, WindowLayout.IncreaseConfig(fontSize));
			control.SetTextColor(color);
		}

		/// <summary>
		/// Only url is used, and baseurl plays no part in the lookup.
		/// </summary>
		private string ImportCss(string url, string baseurl) {
			return paneList.GetResourceString(url);
		}

		private string LoadScriptSource(string url) {
			return paneList.GetResourceString(url);
		}

		/// <summary>
		/// Runs on the script host's DocumentLoaded event and passes XmlFileQueue.managerMap to
		/// ComponentEditor.
		/// </summary>
		private static void OnScriptEvent() {
			ComponentEditor.IncreaseConfig(XmlFileQueue.managerMap);
		}
	}
}
