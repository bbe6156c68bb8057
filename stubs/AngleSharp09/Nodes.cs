// Stand-in for AngleSharp 0.9's DOM objects: each wraps one node of the served AngleSharp, one wrapper per node.
extern alias Served;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AngleSharp.Dom.Css;
using AngleSharp.Dom.Html;
using S = Served::AngleSharp.Dom;
using SH = Served::AngleSharp.Html.Dom;
using SCss = Served::AngleSharp.Css.Dom;

namespace AngleSharp.Dom
{
	class Node : INode
	{
		static readonly ConditionalWeakTable<S.INode, Node> wrappers = new ConditionalWeakTable<S.INode, Node>();

		internal readonly S.INode Served;

		protected Node(S.INode served)
		{
			Served = served;
		}

		/// <summary>The same served node always gives the same wrapper, so wrappers compare by reference.</summary>
		internal static Node Wrap(S.INode node)
		{
			return node == null ? null : wrappers.GetValue(node, Create);
		}

		static Node Create(S.INode node)
		{
			if (node is SH.IHtmlInputElement) return new InputElement(node);
			if (node is SH.IHtmlTextAreaElement) return new TextAreaElement(node);
			if (node is SH.IHtmlSelectElement) return new SelectElement(node);
			if (node is SH.IHtmlButtonElement) return new ButtonElement(node);
			if (node is SH.IHtmlOptionElement) return new OptionElement(node);
			if (node is SH.IHtmlElement) return new HtmlElement(node);
			if (node is S.IElement) return new Element(node);
			if (node is S.IDocument) return new Document(node);
			return new Node(node);
		}

		public IEnumerable<INode> ChildNodes { get { return Served.ChildNodes.Select(Wrap); } }

		public string TextContent
		{
			get { return Served.TextContent; }
			set { Served.TextContent = value; }
		}

		public INode AppendChild(INode child)
		{
			return Wrap(Served.AppendChild(((Node)child).Served));
		}

		public void AddEventListener(string type, DomEventHandler callback, bool capture)
		{
			Served.AddEventListener(type, (sender, ev) => callback(this, new Events.Event()), capture);
		}
	}

	class Element : Node, IElement
	{
		internal new readonly S.IElement Served;

		internal Element(S.INode served) : base(served)
		{
			Served = (S.IElement)served;
		}

		public string Id { get { return Served.Id; } }
		public string OuterHtml { get { return Served.OuterHtml; } }

		public bool HasAttribute(string name)
		{
			return Served.HasAttribute(name);
		}

		public string GetAttribute(string name)
		{
			return Served.GetAttribute(name);
		}

		public void SetAttribute(string name, string value)
		{
			Served.SetAttribute(name, value);
		}

		public void RemoveAttribute(string name)
		{
			Served.RemoveAttribute(name);
		}

		public void Insert(AdjacentPosition position, string html)
		{
			Served.Insert((S.AdjacentPosition)Enum.Parse(typeof(S.AdjacentPosition), position.ToString()), html);
		}

		public void After(params INode[] nodes)
		{
			Served.After(nodes.Select(n => ((Node)n).Served).ToArray());
		}
	}

	class Document : Node, IHtmlDocument
	{
		readonly S.IDocument document;

		internal Document(S.INode served) : base(served)
		{
			document = (S.IDocument)served;
		}

		public IElement DocumentElement { get { return (IElement)Wrap(document.DocumentElement); } }
		public IHtmlElement Body { get { return (IHtmlElement)Wrap(document.Body); } }

		public IElement QuerySelector(string selectors)
		{
			return (IElement)Wrap(document.QuerySelector(selectors));
		}

		public IEnumerable<IElement> QuerySelectorAll(string selectors)
		{
			return document.QuerySelectorAll(selectors).Select(e => (IElement)Wrap(e));
		}
	}
}

namespace AngleSharp.Dom.Html
{
	class HtmlElement : Element, IHtmlElement
	{
		readonly SH.IHtmlElement html;

		internal HtmlElement(S.INode served) : base(served)
		{
			html = (SH.IHtmlElement)served;
		}

		/// <summary>Read from the element's style attribute by the served AngleSharp.Css; null where its document has no CSS.</summary>
		public ICssStyleDeclaration Style
		{
			get
			{
				var style = SCss.ElementCssInlineStyleExtensions.GetStyle(html);
				return style == null ? null : new StyleDeclaration(style);
			}
		}
		public string Title { get { return html.Title; } }

		public void DoClick()
		{
			html.DoClick();
		}

		public void DoFocus()
		{
			html.DoFocus();
		}

		public void DoBlur()
		{
			html.DoBlur();
		}

		sealed class StyleDeclaration : ICssStyleDeclaration
		{
			readonly SCss.ICssStyleDeclaration style;

			public StyleDeclaration(SCss.ICssStyleDeclaration style)
			{
				this.style = style;
			}

			public string Width { get { return SCss.StyleDeclarationExtensions.GetWidth(style); } }
			public string Height { get { return SCss.StyleDeclarationExtensions.GetHeight(style); } }
		}
	}

	sealed class InputElement : HtmlElement, IHtmlInputElement
	{
		readonly SH.IHtmlInputElement input;

		internal InputElement(S.INode served) : base(served)
		{
			input = (SH.IHtmlInputElement)served;
		}

		public string Type { get { return input.Type; } }
		public bool IsChecked { get { return input.IsChecked; } }

		public string Name
		{
			get { return input.Name; }
			set { input.Name = value; }
		}
	}

	sealed class TextAreaElement : HtmlElement, IHtmlTextAreaElement
	{
		internal TextAreaElement(S.INode served) : base(served)
		{
		}
	}

	sealed class ButtonElement : HtmlElement, IHtmlButtonElement
	{
		internal ButtonElement(S.INode served) : base(served)
		{
		}
	}

	sealed class SelectElement : HtmlElement, IHtmlSelectElement
	{
		readonly SH.IHtmlSelectElement select;

		internal SelectElement(S.INode served) : base(served)
		{
			select = (SH.IHtmlSelectElement)served;
		}

		public IHtmlOptionsCollection Options { get { return new OptionsCollection(select.Options); } }

		sealed class OptionsCollection : IHtmlOptionsCollection
		{
			readonly SH.IHtmlOptionsCollection options;

			public OptionsCollection(SH.IHtmlOptionsCollection options)
			{
				this.options = options;
			}

			public int Length { get { return options.Length; } }

			public IEnumerator<IHtmlOptionElement> GetEnumerator()
			{
				return options.Select(o => (IHtmlOptionElement)Node.Wrap(o)).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}

	sealed class OptionElement : HtmlElement, IHtmlOptionElement
	{
		readonly SH.IHtmlOptionElement option;

		internal OptionElement(S.INode served) : base(served)
		{
			option = (SH.IHtmlOptionElement)served;
		}

		public string Text { get { return option.Text; } }
		public string Value { get { return option.Value; } }
	}
}
