// Stand-in for the Fclp library (not served here): parses `-Name value` and `--Name` switches into the properties of an object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fclp {
	public class FluentCommandLineParser<T> where T : new() {
		readonly List<Option> options = new List<Option>();

		public bool IsCaseSensitive { get; set; } = true;

		public T Object { get; } = new T();

		public CommandLineOption<TProperty> Setup<TProperty>(Expression<Func<T, TProperty>> property) {
			var option = new Option { Property = (PropertyInfo)((MemberExpression)property.Body).Member };
			options.Add(option);
			return new CommandLineOption<TProperty>(option);
		}

		/// <summary>
		/// Reads each argument that starts with '-' or '--' as a switch name; a bool switch is set
		/// on its own, any other takes the next argument as its value. Unknown switches and loose
		/// arguments are passed over; options not given get their default.
		/// </summary>
		public CommandLineParserResult Parse(string[] args) {
			var comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			var result = new CommandLineParserResult();
			var given = new HashSet<Option>();
			for (int i = 0; i < args.Length; i++) {
				if (!args[i].StartsWith("-"))
					continue;
				string name = args[i].TrimStart('-');
				var option = options.FirstOrDefault(o => string.Equals(o.Name, name, comparison));
				if (option == null)
					continue;
				given.Add(option);
				if (option.IsSwitch) {
					option.Bind(Object, true);
				} else if (i + 1 < args.Length) {
					try {
						option.Bind(Object, Convert.ChangeType(args[++i], option.Type));
					} catch (FormatException e) {
						result.Errors.Add(string.Format("Option '{0}': {1}", name, e.Message));
					}
				} else {
					result.Errors.Add(string.Format("Option '{0}' needs a value.", name));
				}
			}
			foreach (var option in options.Where(o => !given.Contains(o) && o.HasDefault))
				option.Bind(Object, option.Default);
			return result;
		}
	}

	sealed class Option {
		internal PropertyInfo Property;
		internal string Name;
		internal bool HasDefault;
		internal object Default;
		internal Type Type => Property.PropertyType;
		internal bool IsSwitch => Type == typeof(bool);
		internal void Bind(object target, object value) => Property.SetValue(target, value);
	}

	public class CommandLineOption<TProperty> {
		readonly Option option;

		internal CommandLineOption(Option option) { this.option = option; }

		public CommandLineOption<TProperty> As(string name) {
			option.Name = name;
			return this;
		}

		public CommandLineOption<TProperty> SetDefault(TProperty value) {
			option.HasDefault = true;
			option.Default = value;
			return this;
		}
	}

	public class CommandLineParserResult {
		internal readonly List<string> Errors = new List<string>();

		public bool HasErrors => Errors.Count > 0;
		public string ErrorText => string.Join(Environment.NewLine, Errors);
	}
}
