/*
 * Reads and writes a sectioned key=value text format held as nested dictionaries keyed by section
 * name. Entries that appear before any header go into the "" section.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;


namespace IxdaRex
{
	public sealed class WindowLoader
	{
		public WindowLoader ()
		{
		}

		public static Dictionary<string,Dictionary<string,string>> IncreaseConfig(string raw)
		{
			Dictionary<string, Dictionary<string,string>> sections = new Dictionary<string, Dictionary<string,string>> ();
			sections.Add (string.Empty, new Dictionary<string, string> ());

			string [] lines = raw.Split ('\n');
			string currentSection = string.Empty;
			foreach (string line in lines) {
				// A header "(*net*)" is stored under the key "*net*", since only the outer
				// parentheses are cut off. Lines are split on '\n' only, so on CRLF input each
				// line keeps a trailing '\r'.
				if (line.StartsWith("(*") && line.EndsWith("*)")) {
					currentSection = line.Substring (1, line.Length - 2);
					if (!sections.ContainsKey (currentSection)) {
						sections [currentSection] = new Dictionary<string, string> ();
					}
					continue;
				}
				if (line.Contains ("=")) {
					// Only the text up to a second '=' is kept as the value, and a repeated key in
					// one section makes Add throw.
					string [] parts = line.Split ('=');
					string key = parts [0];
					string value = parts [1];
					Dictionary<string,string> section = sections [currentSection];
					section.Add (key, value);
				}
			}


			return sections;
		}

		public static string RebuildControl(Dictionary<string, Dictionary<string, string>> collection)
		{
			string content = string.Empty;
			foreach(KeyValuePair<string, Dictionary<string,string>> kvpS_S in collection) {
				// Each stored section key is written as a bare line, so headers come out without
				// parentheses and the "" section as an empty line.
				content = string.Concat(content, kvpS_S.Key, "\r\n");
				foreach(KeyValuePair<string,string> kvpS in kvpS_S.Value) {
					content = string.Concat(content, kvpS.Key, "=", kvpS.Value, "\r\n");
				}
			}


			return content;
		}
	}

}
