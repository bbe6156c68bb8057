/*
 * Turns a column collection into a JSON array for the web client, one object per column with its
 * name, caption, width, visibility, position and a type tag picked from the column's runtime
 * class.
 */
using Nancy;
using Newtonsoft.Json.Linq;
using System.Runtime;

namespace WebInterface
{
	public static partial class WebServer
	{

		private static JArray ColumnDefsToJObject(IxdaRex.TextFileType columns)
		{
			JArray arr = new JArray();
			int i = 0;
			foreach (IxdaRex.DomainTable col in columns)
			{
				dynamic obj = new JObject();
				obj.name = col.Name;
				obj.caption = col.Caption;
				obj.width = col.CopyResource;
				obj.visible = col.Visible;
				// Zero-based position, so the third column gets 2.
				obj.fixedLeft = (i++);
				// Checks run in order, so the first match wins; unmatched columns become User.
				if (col is IxdaRex.WindowSite) {
					obj.type = ColumnType.Hop;
				} else if (col is IxdaRex.EditorSite) {
					obj.type = ColumnType.IPAddress;
				} else if (col is IxdaRex.StreamLayout) {
					obj.type = ColumnType.DNSName;
				} else if (col is IxdaRex.ContextEventArgs) {
					obj.type = ColumnType.Graph;
				} else {
					obj.type = ColumnType.User;
				}
				arr.Add(obj);
			}
			return arr;
		}
	}
}
