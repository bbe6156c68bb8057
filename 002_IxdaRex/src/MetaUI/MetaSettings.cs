/*
 * Maps an object onto a tree of named settings that can be written back, looked up by dotted path
 * and serialized as JSON. MetaSettings.Load builds the MetaSetting tree from an object, Save
 * writes it back, GetSetting walks paths with alias prefixes, and Deserialize calls Init so that
 * Root.Init receives the owning instance. ReferenceHelper and TraitTree read a Trait tree from
 * JSON and graft one tree's top-level traits into another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MetaUI
{
	public class MetaSettingOptionAttribute : Attribute
	{
		public MetaSettingOptionAttribute (MemberInclusion inclusion)
		{
			MemberInclusion = inclusion;
		}

		public MemberInclusion MemberInclusion { get; private set; }
	}

	public class MetaSettingSerializeAttribute : Attribute
	{
		public MetaSettingSerializeAttribute ()
		{
		}
	}

	public class MetaSettingIgnoreAttribute : Attribute
	{
		public MetaSettingIgnoreAttribute ()
		{
		}
	}

	public static class ReferenceHelper {
		/// <summary>
		/// Reads the stream as UTF-8; disposing the reader also closes the caller's stream.
		/// </summary>
		public static TraitTree LoadTree(Stream stream) {
			using (var reader = new StreamReader (stream, System.Text.Encoding.UTF8)) {
				return LoadTree (reader.ReadToEnd ());
			}
		}

		public static TraitTree LoadTree(string content) {
			var tree = JsonConvert.DeserializeObject<TraitTree> (content);
			return tree;
		}

		public static void MergeReferences(TraitTree tree) {
			MergeBranch (tree, tree.Root);
		}
		
		/// <summary>
		/// Depth-first walk; a null node or a null Children list counts as a leaf.
		/// </summary>
		static void MergeBranch(TraitTree tree, Trait meta) {
			foreach (var neighbor in meta?.Children ?? new List<Trait>()) {
				MergeBranch (tree, neighbor);
			}
		}
	}

	public class TraitTree {
		[XmlIgnore]
		public MetaSettings Settings;
		[XmlElement("References")]
		public List<string> References = new List<string>();
		public List<string> Javascripts = new List<string>();

		public TraitTree() {
		}

		public Trait Root { get; set; }
		[XmlIgnore]
		public string Name { get; set; }

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>
		/// Adds other's top-level traits under newParent, or under this tree's Root when newParent
		/// is null; other's root itself is not added.
		/// </summary>
		public void MergeTraits(TraitTree other, Trait newParent, bool includeNewRoot) {
			if (newParent == null) {
				newParent = Root;
			}

			foreach (var item in other.Root.Children) {
				newParent.AddChild (item);
			}
		}

		public string Serialize() {
			return JsonConvert.SerializeObject (this);
		}
	}

	public class MetaSettings
	{
		public MetaSettings ()
		{
			Root = new MetaSetting ();
		}

		public MetaSettings(object source) {
			Root = new MetaSetting ();
			Load (source);
		}

		public event SettingChangedHandler SettingChangedEvent;
		
		public event SettingChangedHandler OnChange
		{
			add { SettingChangedEvent += value; }
			remove { SettingChangedEvent -= value; }
		}

		/// <summary>
		/// A null source is ignored; otherwise old children are dropped and the root takes the
		/// source's type name before Root.Load rebuilds the tree from that type and instance.
		/// </summary>
		public void Load(object source) {
			if (source != null) {
				Root.Children = null;
				Root.Name = source.GetType ().Name;
				Root.Load (source.GetType (), source);
			}
		}

		public void Rename(string name, string newName) {

		}
		
		public MetaSetting Root { get; set; }
		public Dictionary<string, string> Aliases = new Dictionary<string, string> ();

		
		public void FireSettingChanged(MetaSetting setting) {
			if (SettingChangedEvent != null)
			
				SettingChangedEvent (setting);
			
		}

		public void Init() {
			Root.Init (this);
		}

		public void Save(object target)
		{
			if (Root.Children != null) {
				Root.Save (target);
			}
		}

		public MetaSetting this[string path] {
			get {
				return GetSetting (path);
			}
		}

		/// <summary>
		/// Throws if the path does not resolve or if index falls outside that setting's Children.
		/// </summary>
		public void DeleteAtIndex(string path, int index) {
			var setting = GetSetting (path);
			setting.Children.RemoveAt (index);
		}

		public MetaSetting GetSetting (string path, MetaSetting relativeTo = null)
		{
			MetaSetting target = null;

			if (relativeTo == null) {
				// Applies only to root-relative lookups: the first alias, in dictionary order,
				// whose key starts the path is used, so alias "ui" -> "Display.Ui" turns
				// "ui.Width" into "Display.Ui.Width".
				foreach (var pair in Aliases) {
					if (path.StartsWith (pair.Key)) {
						string newPath = pair.Value;
						
						string delta = path.Replace(pair.Key, string.Empty);
						newPath = newPath + delta;
						
						path = newPath;
						
						break;
					}
				}
			}

			var parts = path.Split ('.');
			MetaSetting current;
			if (relativeTo == null) {
				current = Root;
			} else {
				current = relativeTo;
			}
			
			for (var x = 0; x < parts.Length; x++) {
				var part = parts [x];
				
				current = current.GetSetting (part);
				
				if (current == null) {
					break;
				}

				// Set only when the last segment resolves, so a partial match like
				// "Display.Missing" returns null rather than Display.
				if(x == parts.Length - 1) {
					target = current;
				}
			}
			return target;
		}

		/// <summary>
		/// Adds other's top-level settings to this Root by reference, creating the list if needed;
		/// they also remain in other's list.
		/// </summary>
		public void Merge(MetaSettings other) {
			if (other.Root == null || other.Root.Children == null)
				return;

			if (Root.Children == null)
				Root.Children = new List<MetaSetting> ();

			foreach (var child in other.Root.Children)
				Root.Children.Add (child);
		}

		public string Serialize(bool formatted) {
			return JsonConvert.SerializeObject (this, formatted ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
		}

		public static string Serialize(object source, bool includeDefaults = true, bool formatted = false) {
			var settings = new MetaSettings (source);
			return settings.Serialize (formatted);
		}

		public static MetaSettings Deserialize(string json) {
			var item = JsonConvert.DeserializeObject<MetaSettings> (json);

			item.Init ();
			return item;
		}
	}

}
