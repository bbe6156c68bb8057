// Stand-in for LiteHtmlSharp's Container and Document (a renderer): the document holds its HTML and lays nothing out.
using System;

namespace LiteHtmlSharp
{
	public struct ElementInfo
	{
		public int PosX;
		public int PosY;
		public int Width;
		public int Height;
	}

	/// <summary>Called for each element the renderer creates; the result is the element's control id, 0 for none.</summary>
	public delegate int CreateElementFunc(string tag, string attributes, ref ElementInfo elementInfo);

	public struct web_color
	{
		public byte red;
		public byte green;
		public byte blue;
		public byte alpha;
	}

	public class Container
	{
		public Container()
		{
			Document = new Document();
		}

		public Document Document { get; }
		public CreateElementFunc CreateElementCallback { get; set; }
		public Func<string, string, string> ImportCssCallback { get; set; }

		/// <summary>Raised after the document is drawn; nothing is drawn here.</summary>
		public event Action DocumentDrawn;
		/// <summary>Raised when a link in the drawn document is clicked.</summary>
		public event Action<string> AnchorClicked;
		/// <summary>Raised when the document's title is read while it is laid out.</summary>
		public event Action<string> CaptionDefined;
		public event Action<string> RenderHtmlRequested;

		/// <summary>Asks the view that shows this container to load the HTML.</summary>
		public void Render(string html)
		{
			RenderHtmlRequested?.Invoke(html);
		}
	}

	/// <summary>Holds the loaded HTML. Nothing is laid out, so it has no size and no element has a place.</summary>
	public class Document
	{
		internal string Html;

		public int Render(int maxWidth)
		{
			return 0;
		}

		public int Width()
		{
			return 0;
		}

		public int Height()
		{
			return 0;
		}

		public ElementInfo? GetElementInfo(int id)
		{
			return null;
		}
	}
}
