// Stand-in for AngleSharp 0.9's HtmlParser: parses with the served AngleSharp's HtmlParser.
extern alias Served;
using System.Linq;
using AngleSharp.Dom;
using AngleSharp.Dom.Html;
using SP = Served::AngleSharp.Html.Parser;

namespace AngleSharp.Parser.Html
{
	public class HtmlParser
	{
		readonly SP.HtmlParser parser;

		public HtmlParser(Configuration configuration)
		{
			parser = new SP.HtmlParser(new SP.HtmlParserOptions(), Served::AngleSharp.BrowsingContext.New(configuration.Served));
		}

		public IHtmlDocument Parse(string source)
		{
			return (IHtmlDocument)Node.Wrap(parser.ParseDocument(source));
		}

		public INode[] ParseFragment(string source, IElement contextElement)
		{
			return parser.ParseFragment(source, ((Element)contextElement).Served).Select(Node.Wrap).ToArray();
		}
	}
}
