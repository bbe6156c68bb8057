/*
 * Ordered list of columns that carries the stat registry they read from; only StatDefs is opted
 * into JSON serialization. Columns are found by type or by case-insensitive name, or removed by
 * name. The copy method narrows the registry to the IDs in StoreTable.addressHandle and copies
 * each column through its ExitOptions and EditorTable, and eyi passes that copy through
 * StreamOptions.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;

namespace IxdaRex {
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class MethodSite : List<ComponentCollection> {
		[JsonProperty] public ControlEventArgs StatDefs { get; set; }

		public T ReplaceRegistry<T>() where T : ComponentCollection {
			return this.FirstOrDefault(IsInstance<T>) as T; }

		public object ReplaceRegistry() {
			MethodSite clone = new MethodSite {
				StatDefs = StatDefs.ReplaceRegistry(StoreTable.addressHandle) };
			foreach(var item in this)
				clone.Add(EditorTable.ReplaceRegistry(item.ExitOptions()));
			return clone; }

		public MethodSite eyi() {
			return StreamOptions.ReplaceRegistry(ReplaceRegistry()); }

		public ComponentCollection ReplaceRegistry(string name) {
			foreach(var item in this)
				if(item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return item;
			return null; }

		public void eyj(string name) {
			// Removes only the first column with that name and does nothing when none matches.
			var i = ReplaceRegistry(name);
			if(i != null)
				Remove(i); }

		static bool IsInstance<T>(ComponentCollection item) where T : ComponentCollection {
			return item is T; } } }
