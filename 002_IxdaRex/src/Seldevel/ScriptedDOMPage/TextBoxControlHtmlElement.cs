/*
 * Presents an HTML text input or a textarea as a text box control with Text and Placeholder
 * properties. Text is stored in the value attribute on inputs and in the text content on
 * textareas. Changes made through the setters and DOM mutations passed to ProcessMutation both
 * raise TextChanged or PlaceHolderChanged, and text changes also call RaiseChanged.
 */
using System;
using AngleSharp.Dom;
using AngleSharp.Dom.Html;
using System.Linq;
using IxdaRex;

namespace Seldevel.ScriptedDOMPage
{
	public class TextBoxControlHtmlElement : ControlHtmlElement
	{
		public event Action<TextBoxControlHtmlElement, string> TextChanged;

		public Action<TextBoxControlHtmlElement, string> PlaceHolderChanged;

		public string Text
		{
			get
			{
				var htmlInput = HtmlElement as IHtmlInputElement;
				if (htmlInput != null)
				{
					// Reads the value attribute, which is also what the setter writes and what
					// ProcessMutation watches.
					return htmlInput.GetAttribute("value");
				}

				// Any element that is not an input is treated as a textarea, which the
				// constructor's check guarantees.
				var textArea = (IHtmlTextAreaElement)HtmlElement;
				return textArea.TextContent;
			}
			set
			{
				// Skipping equal values keeps repeated assignments from raising events.
				if (Text != value)
				{
					var htmlInput = HtmlElement as IHtmlInputElement;
					if (htmlInput != null)
					{
						htmlInput.SetAttribute("value", value);
					}
					else
					{
						var textArea = (IHtmlTextAreaElement)HtmlElement;
						textArea.TextContent = value;
					}

					TextChanged?.Invoke(this, value);
					RaiseChanged();
				}
			}
		}

		public string Placeholder
		{
			get
			{
				return HtmlElement.GetAttribute("placeholder");
			}
			set
			{
				if (Placeholder != value)
				{
					HtmlElement.SetAttribute("placeholder", value);
					PlaceHolderChanged(this, value);
				}
			}
		}

		public override string Type
		{
			get
			{
				return "TextBox";
			}
		}

		public bool IsTextArea => HtmlElement is IHtmlTextAreaElement;

		public string InputType
		{
			get
			{
				// Null for textareas.
				return (HtmlElement as IHtmlInputElement)?.Type;
			}
		}

		public TextBoxControlHtmlElement(IHtmlElement htmlElement, NetworkResolver invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
			// Accepts inputs only of the six listed types, plus any textarea; an input of type
			// checkbox, for example, throws.
			if (!(HtmlElement is IHtmlInputElement
				  ? new[] { "email", "number", "password", "search", "tel", "text" }.Contains(((IHtmlInputElement)HtmlElement).Type)
				  : HtmlElement is IHtmlTextAreaElement))
			{
				throw new ArgumentException("HTML Element type not supported");
			}
		}

		protected override void ProcessMutation(IMutationRecord record)
		{
			base.ProcessMutation(record);

			// Value attribute changes cover inputs, while characterData records cover edits to
			// textarea text.
			if (record.AttributeName == "value" || record.Type == "characterData")
			{
				TextChanged?.Invoke(this, Text);
				RaiseChanged();
			}
			else if (record.AttributeName == "placeholder")
			{
				PlaceHolderChanged?.Invoke(this, Placeholder);
			}
		}
	}
}
