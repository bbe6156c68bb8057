// Stand-in for the Mustache.NET library (not served here; the served template packages lack its inline tags and KeyFound hook): {{key.path[:format]}}, {{#if}}/{{#else}}, {{#each}} with {{this}}, and registered inline tags {{#name 'argument'}}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Mustache {
	public sealed class FormatCompiler {
		static readonly Regex Tag = new Regex(@"\{\{((?:'[^']*'|""[^""]*""|[^'""}]|\}(?!\}))*)\}\}");
		static readonly Regex Token = new Regex(@"'[^']*'|""[^""]*""|\S+");
		readonly Dictionary<string, InlineTagDefinition> inlineTags = new Dictionary<string, InlineTagDefinition>();

		public bool RemoveNewLines { get; set; }

		public void RegisterTag(InlineTagDefinition definition, bool isTopLevel) => inlineTags[definition.Name] = definition;

		/// <summary>Parses the template into a generator; an unknown or unbalanced tag throws FormatException.</summary>
		public Generator Compile(string format) {
			var generator = new Generator();
			var root = new Block(null, null);
			var block = root;
			int at = 0;
			foreach (Match match in Tag.Matches(format)) {
				block.Add(Text(format.Substring(at, match.Index - at)));
				at = match.Index + match.Length;
				string[] tokens = Token.Matches(match.Groups[1].Value).Cast<Match>().Select(m => m.Value).ToArray();
				if (tokens.Length == 0)
					throw new FormatException("Empty tag at " + match.Index);
				string head = tokens[0];
				if (head == "#if" || head == "#each") {
					block = new Block(head.Substring(1), block) { Key = tokens.ElementAtOrDefault(1) ?? throw new FormatException(head + " needs a key at " + match.Index) };
					block.Parent.Add(block.Render);
				} else if (head == "#else" && block.Name == "if") {
					block.Else = new List<Action<TextWriter, Scope>>();
				} else if (head.StartsWith("/")) {
					if (block.Name != head.Substring(1))
						throw new FormatException("Unexpected " + head + " at " + match.Index);
					block = block.Parent;
				} else if (head.StartsWith("#")) {
					InlineTagDefinition definition;
					if (!inlineTags.TryGetValue(head.Substring(1), out definition))
						throw new FormatException("Unknown tag " + head + " at " + match.Index);
					block.Add((writer, scope) => definition.GetText(writer, definition.Arguments(tokens.Skip(1), scope), scope));
				} else {
					string[] parts = head.Split(new[] { ':' }, 2);
					block.Add((writer, scope) => generator.Write(writer, scope.Find(parts[0]), parts.ElementAtOrDefault(1)));
				}
			}
			if (block != root)
				throw new FormatException("Missing {{/" + block.Name + "}}");
			block.Add(Text(format.Substring(at)));
			generator.Root = root.Render;
			return generator;
		}

		Action<TextWriter, Scope> Text(string text) {
			if (RemoveNewLines)
				text = text.Replace("\r", string.Empty).Replace("\n", string.Empty);
			return (writer, scope) => writer.Write(text);
		}

		sealed class Block {
			internal readonly string Name;
			internal readonly Block Parent;
			internal string Key;
			internal readonly List<Action<TextWriter, Scope>> Body = new List<Action<TextWriter, Scope>>();
			internal List<Action<TextWriter, Scope>> Else;

			internal Block(string name, Block parent) { Name = name; Parent = parent; }

			internal void Add(Action<TextWriter, Scope> part) => (Else ?? Body).Add(part);

			internal void Render(TextWriter writer, Scope scope) {
				if (Name == null) {
					Body.ForEach(part => part(writer, scope));
				} else if (Name == "if") {
					(IsTrue(scope.Find(Key)) ? Body : Else ?? new List<Action<TextWriter, Scope>>()).ForEach(part => part(writer, scope));
				} else {
					foreach (object item in (IEnumerable)scope.Find(Key) ?? new object[0]) {
						var inner = new Scope(item, scope);
						Body.ForEach(part => part(writer, inner));
					}
				}
			}

			static bool IsTrue(object value) {
				switch (value) {
					case null: return false;
					case bool flag: return flag;
					case string text: return text.Length > 0;
					case IEnumerable items: return items.GetEnumerator().MoveNext();
					default: return true;
				}
			}
		}
	}

	public sealed class Generator {
		internal Action<TextWriter, Scope> Root;

		internal Generator() { }

		public event EventHandler<KeyFoundEventArgs> KeyFound;

		public string Render(object source) {
			var writer = new StringWriter();
			Root(writer, new Scope(source, null));
			return writer.ToString();
		}

		internal void Write(TextWriter writer, object value, string format) {
			var args = new KeyFoundEventArgs { Substitute = value };
			KeyFound?.Invoke(this, args);
			writer.Write(format != null && args.Substitute is IFormattable formattable ? formattable.ToString(format, null) : args.Substitute);
		}
	}

	public sealed class KeyFoundEventArgs : EventArgs {
		public object Substitute { get; set; }
	}

	/// <summary>The objects a template reads from, innermost first.</summary>
	public sealed class Scope {
		readonly object value;
		readonly Scope parent;

		internal Scope(object value, Scope parent) { this.value = value; this.parent = parent; }

		/// <summary>Finds "this" or a dotted member path; the first name is looked for outward through the scopes.</summary>
		internal object Find(string key) {
			if (key == "this")
				return value;
			string[] names = key.Split('.');
			for (Scope scope = this; scope != null; scope = scope.parent) {
				object found;
				if (TryMember(scope.value, names[0], out found)) {
					foreach (string name in names.Skip(1))
						if (!TryMember(found, name, out found))
							throw new KeyNotFoundException("Template key not found: " + key);
					return found;
				}
			}
			throw new KeyNotFoundException("Template key not found: " + key);
		}

		static bool TryMember(object source, string name, out object found) {
			found = null;
			if (source is IDictionary dictionary) {
				found = dictionary[name];
				return dictionary.Contains(name);
			}
			PropertyInfo property = source?.GetType().GetProperty(name);
			if (property != null) {
				found = property.GetValue(source);
				return true;
			}
			FieldInfo field = source?.GetType().GetField(name);
			found = field?.GetValue(source);
			return field != null;
		}
	}

	public abstract class InlineTagDefinition {
		protected InlineTagDefinition(string name) { Name = name; }

		internal string Name { get; }

		protected internal virtual IEnumerable<TagParameter> GetParameters() => Enumerable.Empty<TagParameter>();

		public abstract void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context);

		/// <summary>Pairs the tag's arguments with its parameters in order: a quoted argument is text, any other a key.</summary>
		internal Dictionary<string, object> Arguments(IEnumerable<string> tokens, Scope scope) {
			var arguments = new Dictionary<string, object>();
			var given = tokens.ToList();
			int index = 0;
			foreach (TagParameter parameter in GetParameters()) {
				string token = index < given.Count ? given[index++] : null;
				if (token == null && parameter.IsRequired)
					throw new FormatException("Tag " + Name + " needs the argument " + parameter.Name);
				arguments[parameter.Name] = token == null ? parameter.DefaultValue
					: token[0] == '\'' || token[0] == '"' ? token.Substring(1, token.Length - 2) : scope.Find(token);
			}
			return arguments;
		}
	}

	public sealed class TagParameter {
		public TagParameter(string name) { Name = name; }

		public string Name { get; }
		public bool IsRequired { get; set; }
		public object DefaultValue { get; set; }
	}
}
