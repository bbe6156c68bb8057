// Stand-in for AngleSharp 0.9's DOM interfaces (AngleSharp.Dom, .Dom.Html, .Dom.Css, .Dom.Events) and MutationObserver.
extern alias Served;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom.Css;
using AngleSharp.Dom.Html;
using S = Served::AngleSharp.Dom;

namespace AngleSharp.Dom
{
	public delegate void DomEventHandler(object sender, Events.Event ev);

	public delegate void MutationCallback(IMutationRecord[] mutations, MutationObserver observer);

	public enum AdjacentPosition
	{
		AfterEnd
	}

	public interface INode
	{
		IEnumerable<INode> ChildNodes { get; }
		string TextContent { get; set; }
		INode AppendChild(INode child);
		void AddEventListener(string type, DomEventHandler callback, bool capture);
	}

	public interface IElement : INode
	{
		string Id { get; }
		string OuterHtml { get; }
		bool HasAttribute(string name);
		string GetAttribute(string name);
		void SetAttribute(string name, string value);
		void RemoveAttribute(string name);
		void Insert(AdjacentPosition position, string html);
		void After(params INode[] nodes);
	}

	public interface IDocument : INode
	{
		IElement DocumentElement { get; }
		IHtmlElement Body { get; }
		IElement QuerySelector(string selectors);
		IEnumerable<IElement> QuerySelectorAll(string selectors);
	}

	public interface IMutationRecord
	{
		string Type { get; }
		INode Target { get; }
		IEnumerable<INode> Added { get; }
		IEnumerable<INode> Removed { get; }
		string AttributeName { get; }
	}

	public class MutationObserver
	{
		readonly S.MutationObserver served;

		public MutationObserver(MutationCallback callback)
		{
			served = new S.MutationObserver((records, observer) => callback(records.Select(r => (IMutationRecord)new MutationRecord(r)).ToArray(), this));
		}

		public void Connect(INode target, bool childList, bool subtree, bool? attributes, bool? characterData, bool? attributeOldValue, bool? characterDataOldValue, IEnumerable<string> attributeFilter)
		{
			served.Connect(((Node)target).Served, childList, subtree, attributes, characterData, attributeOldValue, characterDataOldValue, attributeFilter);
		}

		sealed class MutationRecord : IMutationRecord
		{
			readonly S.IMutationRecord record;

			public MutationRecord(S.IMutationRecord record)
			{
				this.record = record;
			}

			public string Type { get { return record.Type; } }
			public INode Target { get { return Node.Wrap(record.Target); } }
			public IEnumerable<INode> Added { get { return record.Added?.Select(Node.Wrap); } }
			public IEnumerable<INode> Removed { get { return record.Removed?.Select(Node.Wrap); } }
			public string AttributeName { get { return record.AttributeName; } }
		}
	}
}

namespace AngleSharp.Dom.Events
{
	public class Event
	{
	}
}

namespace AngleSharp.Dom.Css
{
	public interface ICssStyleDeclaration
	{
		string Width { get; }
		string Height { get; }
	}
}

namespace AngleSharp.Dom.Html
{
	public interface IHtmlElement : IElement
	{
		ICssStyleDeclaration Style { get; }
		string Title { get; }
		void DoClick();
		void DoFocus();
		void DoBlur();
	}

	public interface IHtmlInputElement : IHtmlElement
	{
		string Type { get; }
		string Name { get; set; }
		bool IsChecked { get; }
	}

	public interface IHtmlTextAreaElement : IHtmlElement
	{
	}

	public interface IHtmlButtonElement : IHtmlElement
	{
	}

	public interface IHtmlSelectElement : IHtmlElement
	{
		IHtmlOptionsCollection Options { get; }
	}

	public interface IHtmlOptionsCollection : IEnumerable<IHtmlOptionElement>
	{
		int Length { get; }
	}

	public interface IHtmlOptionElement : IHtmlElement
	{
		string Text { get; }
		string Value { get; }
	}

	public interface IHtmlDocument : IDocument
	{
	}
}
