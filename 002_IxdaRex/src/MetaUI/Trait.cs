using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Dynamic;
using Newtonsoft.Json.Linq;

namespace MetaUI
{
	public class Trait
	{
		public Trait()
		{
		}

		// tree
		[XmlElement("Trait")]
		[JsonProperty("Trait")]
		public List<Trait> Children { get; set; }

		[XmlAttribute("Name")]
		[DefaultValue(null)]
		public string Name { get; set; }

		/// <summary>
		/// All attributes not explicitly serialized
		/// </summary>
		[XmlIgnore]
		public ExpandoObject Extras { get; set; }

		[XmlAttribute("Type")]
		public string Type;

		/// <summary>
		/// This is serialized into "Setting" attribute to support multiple selection
		/// </summary>
		[XmlAttribute("Setting")]
		[JsonProperty("Setting")]
		public string SettingPath;

		[XmlAttribute("Label")]
		[DefaultValue(null)]
		public string Label;

		public string Content { get; set; }
		
		[XmlAttribute("Hint")]
		[DefaultValue(null)]
		public string Hint;

		[XmlAttribute("Validation")]
		public string Validation;

		/// <summary>
		/// All attributes are serialized into this
		/// 
		/// </summary>
		[XmlAttribute("Attributes")]
		[DefaultValue(null)]
		public ExpandoObject Attributes;

		[XmlIgnore]
		[JsonIgnore]
		private string _settingName;

		[XmlIgnore]
		[JsonIgnore]
		public string SettingName {
			get {
				// Computed once and cached, so a later change to SettingPath does not update
				// SettingName. For "Display.Font.Size" it gives "Size"; a null or empty path gives
				// the empty string.
				if (_settingName == null) {
					if (string.IsNullOrEmpty (SettingPath)) {
						_settingName = string.Empty;
					} else {
						var i = SettingPath.LastIndexOf ('.');
						if (i >= 0) {
							_settingName = SettingPath.Substring (i + 1);
						} else {
							_settingName = SettingPath;
						}
					}
				}
				return _settingName;
			}
		}

		public Trait this [string setting] {
			get {
				// Setting paths are tried before names, so a node whose name equals another node's
				// setting suffix is shadowed.
				var s = GetBySetting (setting);
				if (s == null) {
					s = GetByName (setting);
				}
				if (s == null) {
					throw new MissingSettingException (string.Format ("Setting name or path {0} missing", setting));
				}
				return s;
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public Trait Parent;

		[XmlIgnore]
		[JsonIgnore]
		public TraitTree Tree;

		[XmlIgnore]
		[JsonIgnore]
		public JObject JAttributes;

		[JsonIgnore]
		[XmlIgnore]
		public MetaSetting Setting;

		/// <summary>
		/// Looks for a trait with a Setting element that matches the path argument.
		/// </summary>
		/// <param name="path">Path.</param>
		public Trait GetBySetting (string path)
		{
			if (SettingPath != null) {
				// EndsWith is a plain suffix test, so "Size" also matches "Font.FontSize"; the
				// first match in depth-first order wins, with this node before its children.
				if (SettingPath == path || SettingName == path || SettingPath.EndsWith(path)) {
					return this;
				}
			}
			if (Children != null) {
				foreach (var kid in Children) {
					var found = kid.GetBySetting (path);
					if (found != null) {
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Looks for a trait whose Name field matches the argument.
		/// </summary>
		/// <param name="name">name</param>
		public Trait GetByName (string name)
		{
			// Both null matches too, so GetByName(null) returns the first node without a Name.
			if (Name == name) {
				return this;
			}
			if (Children != null) {
				foreach (var kid in Children) {
					var found = kid.GetByName (name);
					if (found != null) {
						return found;
					}
				}
			}
			return null;
		}

		public void AddChild (Trait child)
		{
			if (Children == null) {
				Children = new List<Trait> ();
			}
			// Contains compares references, since Equals is not overridden; Parent is reassigned
			// even when the child was already present.
			if (!Children.Contains (child)) {
				Children.Add (child);
			}
			child.Parent = this;
		}

		public virtual string GetDisplayName ()
		{
			string dispName = string.Empty;
			if (!string.IsNullOrEmpty (Name)) {
				dispName += "[name: " + Name + "]";
			}
			if (!string.IsNullOrEmpty (Label)) {
				dispName += "[label: " + Label + "]";
			}
			return dispName;
		}

		public string DisplayName {
			get { return GetDisplayName (); }
		}

		/// <summary>
		/// Dictionary to store extra parameters. Note that these will be
		/// lost when serialized, symmetric to user-defined widget configuration
		/// files which are not currently meant to be writable
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		private Dictionary<string,object> _attrMap = new Dictionary<string, object>();

		public virtual void SetAttribute (string name, object value)
		{
			_attrMap [name] = value;
		}

		public virtual object GetAttribute (string name)
		{
			return GetAttribute<object> (name);
		}

		/// <summary>
		/// Gets the extended attribute or returns the default value if it is null
		/// </summary>
		public T GetAttribute<T> (string name)
		{
			// Keys are upper-cased here, but SetAttribute stores names as given, so a value set as
			// "Width" is never found by GetAttribute("Width"); callers must pass upper-case names
			// to SetAttribute.
			name = name.ToUpper ();
			object val;
			// A value already in _attrMap wins over JAttributes; once a parsed value is cached
			// below, later reads never go back to the JSON.
			if (!_attrMap.TryGetValue (name, out val)) {
				if (JAttributes != null) {
					val = JAttributes.Value<T> (name);
				}
			}
			if (val == null) {
				return default(T);
			}
			// A value whose runtime type already equals T is returned as is. Any other mismatch is
			// parsed from its string form, for example "2.5" read as float gives 2.5f, which is
			// then cached.
			if (typeof(T) != val.GetType ()) {
				// Convert.ChangeType is not well supported in mono-monodroid AOT
				Type t = typeof(T);
				if (val.ToString () != null) {
					if (t == typeof(float)) {
						float outval;
						if (float.TryParse (val.ToString (), out outval)) {
							val = outval;
							SetAttribute (name, outval);
						}
					} else if (t == typeof(int)) {
						int outval;
						if (int.TryParse (val.ToString (), out outval)) {
							val = outval;
							SetAttribute (name, outval);
						}
					} else if (t == typeof(bool)) {
						bool outval;
						if (bool.TryParse (val.ToString (), out outval)) {
							val = outval;
							SetAttribute (name, outval);
						}
					} else if (t == typeof(DateTime)) {
						DateTime outval;
						if (DateTime.TryParse (val.ToString (), out outval)) {
							val = outval;
							SetAttribute (name, outval);
						}
					} else if (t == typeof(TimeSpan)) {
						TimeSpan outval;
						if (TimeSpan.TryParse (val.ToString (), out outval)) {
							val = outval;
							SetAttribute (name, outval);
						}
					}
				}
			}
			// If parsing fails, or T is not float, int, bool, DateTime or TimeSpan, val keeps its
			// old type and this cast throws InvalidCastException.
			return (T)val;
		}
	}
}
