/*
 * Holds one node of a settings tree that Newtonsoft JSON serializes through its opt-in members
 * (name, value text, type tag, complex type name, children) and that can mirror an object graph.
 * Load walks an object by reflection and builds a child node for each list item, each
 * ExpandoObject entry and each included writable public property. Save walks the nodes back onto a
 * target object and creates instances from ComplexType where none exist. A value is coerced to the
 * CLR type that ValueType selects and copied as text into ValueStr, and every change notifies this
 * node, each ancestor and the owning Tree. After deserialization, Init must run to attach the
 * Tree, restore parent links and rebuild typed values from ValueStr.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Collections;
using Newtonsoft.Json;
using Seldevel.Utils;

namespace MetaUI
{
	[JsonObject (MemberSerialization.OptIn)]
	public partial class MetaSetting
	{
		/// <summary>
		/// Delegate list behind OnChange; FireSettingChanged reads it directly for this node and
		/// for each ancestor.
		/// </summary>
		SettingChangedHandler _settingChanged;
		[JsonProperty ("Name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set;}

		/// <summary>
		/// Written only by SetValue as the text of the current value, or an empty string when the
		/// value is null; Init parses it back when a deserialized node has no typed value yet.
		/// </summary>
		[JsonProperty ("Value", NullValueHandling = NullValueHandling.Ignore)]
		public string ValueStr { get; private set;}

		[JsonProperty ("Type", NullValueHandling = NullValueHandling.Ignore)]
		public MetaSettingType ValueType { get; set;}

		[JsonProperty ("ComplexType", NullValueHandling = NullValueHandling.Ignore)]
		public string ComplexType { get; set;}

		[JsonProperty ("Children", NullValueHandling = NullValueHandling.Ignore)]
		public List<MetaSetting> Children { get; set;}

		/// <summary>
		/// Not serialized; Init and AddChild set it so that change notifications reach the whole
		/// tree.
		/// </summary>
		public MetaSettings Tree { get; set;}

		/// <summary>
		/// The typed value; SetValue writes it, except where Copy and Save read or assign it
		/// directly without notification.
		/// </summary>
		object _value {get; set;}

		/// <summary>
		/// CLR type matching ValueType, which SetValue converts incoming values to; null for None,
		/// so values are then stored unconverted.
		/// </summary>
		private Type ValueTypeType;

		/// <summary>
		/// Lock-free add and remove: each loop combines against a snapshot and retries when another
		/// thread replaced the field before the compare-exchange.
		/// </summary>
		public event SettingChangedHandler OnChange {
			add {
				SettingChangedHandler handler = _settingChanged;
				SettingChangedHandler localHandler;
				do {
					localHandler = handler;
					SettingChangedHandler newHandler = (SettingChangedHandler)Delegate.Combine(localHandler, value);
					// CompareExchange returns the field's previous content, so the swap succeeded
					// only when that equals the snapshot the new delegate was built from.
					handler = System.Threading.Interlocked.CompareExchange (ref _settingChanged, newHandler, localHandler);
				} while (handler != localHandler);
			}
			remove {
				SettingChangedHandler handler = _settingChanged;
				SettingChangedHandler localHandler;
				do {
					localHandler = handler;
					SettingChangedHandler newHandler = (SettingChangedHandler)Delegate.Remove(localHandler, value);
					handler = System.Threading.Interlocked.CompareExchange (ref _settingChanged, newHandler, localHandler);
				} while (handler != localHandler);
			}
		}
		public object Value
		{
			get
			{
				return GetValue ();
			}

			set
			{
				SetValue (value);
			}
		}

		public MetaSetting Parent { get; set; }

		/// <summary>
		/// For a node loaded from a primitive value this is the parent's object, whose property
		/// named Name holds the value; SetValueAndPersist writes through it.
		/// </summary>
		public object BackingObject { get; set; }

		public MetaSetting this[string setting]
		{
			get { return GetSetting (setting); }
		}

		/// <summary>
		/// Depth-first search that matches this node's Name or dotted Path, or a bracketed list
		/// index, and otherwise asks each child in order, returning the first hit or null.
		/// </summary>
		public MetaSetting GetSetting (string name)
		{
			if (Name == name || Path == name) {
				return this;
			}

			// This node is a list item: the bracketed number must equal its position in the
			// parent's Children. Example: an item named "Point" at position 1 and the query
			// "Point[1]" give start 5, end 7, index text "1", so this node is returned.
			if (Name != null && name.StartsWith (Name) && Parent != null && Parent.ValueType == MetaSettingType.List) {
				var start = name.LastIndexOf ('[');
				var end = name.IndexOf (']');
				if (start >= 0 && end >= 0) {
					var indexStr = name.Substring (start + 1, end - start - 1);
					int primStringindex = 0;
					if (int.TryParse (indexStr, out primStringindex)) {
						int parentIndex = Parent.Children.IndexOf (this);
						if (parentIndex == primStringindex) {
							return this;
						}
					}
				}
			} else if (Name != null && name.StartsWith (Name) && ValueType == MetaSettingType.List) {
				var start = name.LastIndexOf ('[');
				var end = name.IndexOf (']');
				if (start >= 0 && end >= 0) {
					var indexStr = name.Substring (start + 1, end - start - 1);
					int primStringindex = 0;
					if (int.TryParse (indexStr, out primStringindex)) {
						if (Children.Count > primStringindex) {
							return Children[primStringindex];
						}
					}
				}
			}

			if (Children != null) {
				foreach (var child in Children) {
					var childConfig = child.GetSetting (name);
					if (childConfig != null)
						return childConfig;
				}
			}

			return null;
		}

		string _path;

		/// <summary>
		/// Built on first read and kept in _path, so later changes to Name or Parent leave it
		/// unchanged. Example: a root named "Root" with a child "A" gives "Root.A".
		/// </summary>
		public string Path {
			get {
				if (string.IsNullOrEmpty (_path)) {
					if (Parent != null) {
						// _path is still empty here, so this takes the parent's path as the
						// prefix.
						_path = _path + Parent.Path;
					} 

					if (string.IsNullOrEmpty (_path)) {
						_path = Name;
					} else {
						_path = _path + '.' + Name;
					}
				}
				return _path;
			}
		}


		/// <summary>
		/// Deep copy of name, type, value and complex type; each child is copied with the new node
		/// as its parent, so the subtree assembles beneath it before it is attached to the given
		/// parent.
		/// </summary>
		public MetaSetting Copy (MetaSetting parent, bool useBackingObject = false)
		{
			var child = new MetaSetting ();

			child.Name = Name;
			child.ValueType = ValueType;
			child.SetValue (Value);
			child.ComplexType = ComplexType;
			// With useBackingObject, the copy binds to the property of the parent's backing object
			// named Name. A leaf property shares the parent's object and reads its current value
			// straight into _value; a complex property uses that property's object, or a new
			// instance of this node's backing type that is also stored into the property when it
			// was null. The parent must then be non-null.
			if (BackingObject != null) {
				if (useBackingObject) {
					if (parent.BackingObject != null) {
						var info = parent.BackingObject.GetType ().GetProperty (child.Name);
						if (info != null) {
							if (IsPrimitive (info.PropertyType)) {
								child.BackingObject = parent.BackingObject;
								child._value = info.GetValue(parent.BackingObject);
							} else {
								child.BackingObject = info.GetValue (parent.BackingObject);
								if (child.BackingObject == null) {
									child.BackingObject = Activator.CreateInstance (BackingObject.GetType ());
									info.SetValue (parent.BackingObject, child.BackingObject);
								}
							}
						}
					}
					// No binding was found, so the copy gets a fresh instance of the source's
					// backing type.
					if (child.BackingObject == null)
						child.BackingObject = Activator.CreateInstance (BackingObject.GetType ());
				}
			}

			if (Children != null) {
				foreach (var childRelatedSetting in Children) {
					childRelatedSetting.Copy (child, useBackingObject);
				}
			}

			// Attaching comes last; AddChild runs Init, which gives the whole copied subtree the
			// parent's Tree.
			if (parent != null) {
				child.Parent = parent;
				parent.AddChild (child);
			}

			return child;
		}

		/// <summary>
		/// Sets the parent link and then runs Init with this node's Tree, so an added subtree
		/// shares the tree and restores typed values from ValueStr.
		/// </summary>
		public void AddChild (MetaSetting setting)
		{
			if (Children == null) {
				Children = new List<MetaSetting> ();
			}
			setting.Parent = this;
			Children.Add (setting);

			setting.Init (Tree);
		}

		/// <summary>
		/// Merges by Name. Without a same-named child the node is appended. With one, overwrite
		/// removes it and appends the new node at the end of Children, and otherwise the new node's
		/// children are merged recursively while the existing node keeps its own value.
		/// </summary>
		public void AddWithChildren (MetaSetting newSetting, bool overwrite)
		{
			MetaSetting existing = null;
			if (Children != null) {
				foreach (var child in Children) {
					if (child.Name == newSetting.Name) {
						existing = child;
						break;
					}
				}
			}

			if (existing != null) {
				if (overwrite) {
					var removed = Children.Remove (existing);
					AddChild (newSetting);
				} else if (newSetting.Children != null) {
					foreach (var child in newSetting.Children) {
						existing.AddWithChildren (child, overwrite);
					}
				}
			} else {
				AddChild (newSetting);
			}
		}

		/// <summary>
		/// Types stored as leaf values rather than as child trees: CLR primitives, decimal, string,
		/// TimeSpan, DateTime and enums.
		/// </summary>
		static bool IsPrimitive (Type type)
		{
			return type.IsPrimitive || type == typeof (decimal) || type == typeof (string) || type == typeof (TimeSpan) || type == typeof (DateTime) || type.IsEnum;
		}

		/// <summary>
		/// Lists are the values that can be walked item by item.
		/// </summary>
		static bool IsList (Type type, object value)
		{
			// The decision rests on the instance implementing IList, which arrays and List<T> both
			// do.
			return value is IList;
		}

		/// <summary>
		/// The runtime type of a non-null value replaces the declared type. A null value of a
		/// complex type leaves the node without children or ComplexType.
		/// </summary>
		public void Load (Type type, object value)
		{
            if (value != null)
            {
                var vType = value.GetType();
                type = vType;
            }
            if (IsPrimitive(type))
            {
                // Parent must already be set for a leaf value; each loop below assigns
                // child.Parent before calling Load.
                BackingObject = Parent.BackingObject;
                SetType(type);
                SetValue(value);
            }
            else
            {
                if (value == null)
                    return;
                BackingObject = value;
                Children = new List<MetaSetting>();

                // Stored so Save can recreate the object later through Type.GetType.
                ComplexType = type.AssemblyQualifiedName;

                if (IsList(type, value))
                {
                    ValueType = MetaSettingType.List;
                    IEnumerable arr = (IEnumerable)value;
                    foreach (var e in arr)
                    {

                        // Null items get no node, so the number of children can be smaller than
                        // the list count.
                        if (e != null)
                        {
                            MetaSetting child = new MetaSetting();
                            // Items are named by their runtime type name, which GetSetting's
                            // bracket matching compares against.
                            child.Name = e.GetType().Name;
                            child.Parent = this;
                            child.Load(e.GetType(), e);
                            this.Children.Add(child);
                        }
                    }
                }
                else
                {
                    if (type == typeof(ExpandoObject))
                    {
                        dynamic expando = value;
                        foreach (KeyValuePair<string, object> e in expando)
                        {
                            var v = e.Value;
                            MetaSetting child = new MetaSetting();
                            child.Name = e.Key;
                            child.Parent = this;
                            // A null entry is still kept as a child, with no value and no type.
                            if (v != null)
                                child.Load(v.GetType(), v);
                            this.Children.Add(child);
                        }
                    }
                    else if (value is Enumeration)
                    {
                        // An Enumeration is stored as the integer from its Value, while the
                        // instance itself is kept as BackingObject.
                        SetValue(((Enumeration)value).Value);
                        SetType(typeof(int));
                        BackingObject = value;
                    }
                    else
                    {
                        // Without the options attribute, inclusion defaults to OptOut. The same
                        // attribute type decides membership in both modes: with OptIn a property
                        // is kept only if it carries it, with OptOut only if it doesn't. Read-only
                        // properties are skipped in both.
                        var metaSettingOptions = type.GetCustomAttribute<MetaSettingOptionAttribute>();
                        MemberInclusion setInclusion = metaSettingOptions==null ? MemberInclusion.OptOut : metaSettingOptions.MemberInclusion;
                        var properties = type.GetProperties (BindingFlags.Public | BindingFlags.Instance);
                        foreach (PropertyInfo property in properties) {
                            if (!property.CanWrite) continue;
                            if ((setInclusion == MemberInclusion.OptIn) && (property.GetCustomAttributes(typeof (MetaSettingIgnoreAttribute), true)).Length == 0)  continue;
                            if ((setInclusion == MemberInclusion.OptOut) && (property.GetCustomAttributes(typeof (MetaSettingIgnoreAttribute), true)).Length > 0)  continue;

                            var v = property.GetValue (value);

                            MetaSetting child = new MetaSetting ();
                            child.Name = property.Name;
                            child.Parent = this;
                            child.Load (property.PropertyType, v);
                            Children.Add (child);

                        }
                    }
                    
                }
            }
			
		}

		/// <summary>
		/// Writes the tree onto target. A list target is rebuilt item by item from Children; any
		/// other target gets each child assigned to the property with the same name.
		/// </summary>
		public void Save (object target)
		{
			if (target == null) return;
			
			var targetType = target.GetType ();
			if (IsList (targetType, target)) {
				// Element type t is the type of a property looked up on the list type under a name
				// from BuilderResolver.IncreaseConfig; it decides whether items are written as
				// plain values.
				var t = targetType.GetProperty (IxdaRex.BuilderResolver.IncreaseConfig(84457)).PropertyType;
				var list = (IList)target;
				if (Children == null)
					list.Clear ();
				if (Children != null) {
					// Trailing items are dropped until the count fits. Example: a list of 5 and 3
					// children removes indexes 4 and 3, and the loop then overwrites indexes 0 to
					// 2.
					while (list.Count > Children.Count)
						list.RemoveAt (list.Count - 1);
					for (var i = 0; i < Children.Count; i++) {
						MetaSetting c = Children [i];
						if (IsPrimitive (t)) {
							var cVal = c.GetValue ();
							if (list.Count <= i)
								list.Add (cVal);
							else
								list [i] = cVal;
								
						} else if (c.BackingObject != null) {
							c.Save (c.BackingObject);
							var o = c.BackingObject;
							if(list.Count <=i)
								list.Add(o);
							else
								list [i] = o;
						} else {
							// Otherwise an item of exactly the ComplexType is reused; a missing or
							// differently typed item is replaced by a new instance that the child
							// is then saved into.
							var type = Type.GetType (c.ComplexType);
							object w;
							if (list.Count <= i) {
								w=Activator.CreateInstance (type);
								list.Add(w);
							} else if (list[i].GetType() == type) {
								w = list[i];
							} else {
								list [i] = w=Activator.CreateInstance (type);
							}
							c.Save (w);

						}

					}
				}

			} else {
				var properties = targetType.GetProperties ();

				foreach (var child in Children) {
					
					// For an ExpandoObject target, a leaf value goes in as is, a child without
					// children becomes null, and a complex child reuses or creates the entry's
					// object and recurses into it.
					if (targetType == typeof(ExpandoObject)) {
						var dic = (IDictionary<string, object>)target;
						if (child._value != null && IsPrimitive (child._value.GetType ())) {
							dic[child.Name] = child._value;
						} else if (child.Children == null) {
							dic[child.Name] = null;
						} else {
							object value = null;
							dic.TryGetValue (child.Name, out value);
							if (value == null) {
								Type type = Type.GetType (child.ComplexType);
								value = Activator.CreateInstance (type);
								dic[child.Name] = value;
							}
							child.Save (value);
						}
					}
					
					// Children are matched to properties by exact name, and children with no match
					// are skipped.
					var prop = properties.FirstOrDefault (p => p.Name == child.Name);
					if (prop != null) {
						if (IsPrimitive (prop.PropertyType)) {
							prop.SetValue (target, child.Value);
					}else if (prop.PropertyType.IsSubclassOf(typeof(Enum))) {
						// The method named by the resolved string is looked up on the enum type
						// and invoked with the child's value, and its result is assigned; an
						// exception is thrown when it is missing.
						var method=prop.PropertyType.GetMethod(IxdaRex.BuilderResolver.IncreaseConfig(84466));
						if (method == null) {
							throw new Exception(IxdaRex.BuilderResolver.IncreaseConfig(84491) + prop.PropertyType.Name);
						}
						var r = method.Invoke(prop.PropertyType, new object[]{child.Value});
						prop.SetValue (target, r);

					}else if (child.Children == null) {
							prop.SetValue (target, null);
						} else {
							// The existing object is reused, or one is created from ComplexType
							// and assigned, before recursing into it.
							var value = prop.GetValue (target);
							if (value == null) {
								Type type = Type.GetType (child.ComplexType);
								value = Activator.CreateInstance (type);
								prop.SetValue (target, value);
							} 
							child.Save (value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps a CLR type to its tag, with enums stored as Int32; any other type leaves ValueType
		/// unchanged before the conversion type is refreshed.
		/// </summary>
		public void SetType (Type type)
		{
			if (type == typeof (string)) {
				ValueType = MetaSettingType.String;
            } else if (type == typeof (Int16)) {
				ValueType = MetaSettingType.Int16;
            } else if (type == typeof (Int32)) {
				ValueType = MetaSettingType.Int32;
            } else if (type == typeof (Int64)) {
				ValueType = MetaSettingType.Int64;
            } else if (type == typeof (UInt16)) {
				ValueType = MetaSettingType.UInt16;
            } else if (type == typeof (UInt32)) {
				ValueType = MetaSettingType.UInt32;
            } else if (type == typeof (UInt64)) {
				ValueType = MetaSettingType.UInt64;
            } else if (type.IsEnum) {
				ValueType = MetaSettingType.Int32;
            } else if (type == typeof (Single)) {
				ValueType = MetaSettingType.Float;
            } else if (type == typeof (Boolean)) {
				ValueType = MetaSettingType.Bool;
            } else if (type == typeof (Double)) {
				ValueType = MetaSettingType.Double;
            } else if (type == typeof (Decimal)) {
				ValueType = MetaSettingType.Decimal;
            } else if (type == typeof (TimeSpan)) {
				ValueType = MetaSettingType.Timespan;
            } else if (type == typeof (DateTime)) {
				ValueType = MetaSettingType.DateTime;
			} 

			SetValueTypeType ();
		}

		/// <summary>
		/// Converts with Convert.ChangeType when a target type is known. Example: with ValueType
		/// Int32, a long 5 is stored as int 5, while a text that cannot be parsed throws. Listeners
		/// are notified even when the value is the same as before.
		/// </summary>
		public void SetValue (object value)
		{
			if (ValueTypeType != null && value != null) {
				_value = Convert.ChangeType (value, ValueTypeType);
			} else {
				_value = value;
			}


			// ToString here and the TryParse calls in StringToValueType both use the current
			// culture.
			ValueStr = _value == null ? string.Empty : _value.ToString ();

			FireSettingChanged ();
		}

		/// <summary>
		/// Notification order: this node's handlers, then each ancestor's handlers up to the root
		/// (each receiving the ancestor itself), then the Tree with the changed node.
		/// </summary>
		public void FireSettingChanged ()
		{
			if (_settingChanged != null) {
				_settingChanged (this);
			}
			MetaSetting parent = Parent;
			while (parent != null) {
				if (parent._settingChanged != null)
					parent._settingChanged (parent);

				parent = parent.Parent;
			}

			if (Tree != null) {
				Tree.FireSettingChanged (this);
			}
		}

		/// <summary>
		/// Also assigns the given value to the BackingObject property named Name, so it must be
		/// assignable to that property's type.
		/// </summary>
		public void SetValueAndPersist (object value)
		{
			SetValue (value);

			if (BackingObject != null) {
				var prop = BackingObject.GetType ().GetProperty (Name);
				if (prop != null) {
					prop.SetValue (BackingObject, value);
				}
			}
		}

		/// <summary>
		/// A null value yields default(T); otherwise a cast that unboxes, so an int stored under T
		/// = long throws InvalidCastException.
		/// </summary>
		public T GetValue<T>()
		{
			if (_value == null) {
				return default (T);
			}

			return (T)GetValue (typeof(T));
		}

		public object GetValue ()
		{
			return _value;
		}

		/// <summary>
		/// Returns the stored value, or the type's default when none is stored: 0 for int, null for
		/// reference types.
		/// </summary>
		public object GetValue (Type type)
		{
			if (Value != null) {
				return _value;
			}
			return GetDefault(type);
		}

		private static object GetDefault(Type type)
		{
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}

		/// <summary>
		/// Failed parses give the type's default, such as 0, false or DateTime.MinValue, not null;
		/// String returns its input and any unlisted tag returns null. Example: Timespan with
		/// Milliseconds turns "1500" into 1.5 seconds, while text that isn't a number gives null.
		/// </summary>
		public object StringToValueType (string value, DisplayFormat format = DisplayFormat.NotSpecified)
		{
			object val = null;
			switch (ValueType) {
			
			case MetaSettingType.String:
				val = value;
				break;
			case MetaSettingType.Timespan:
				if (format == DisplayFormat.Milliseconds) {
					long msecs = 0;
					if (long.TryParse (value, out msecs)) {
						val = TimeSpan.FromMilliseconds (msecs);
					}
				} else if (format == DisplayFormat.DisplayTime) {
					val = TimeSpanParser.TimeSpanFromString (value);
				} else {
					TimeSpan.TryParse (value, out TimeSpan ts);
					val = ts;
				}
				break;
			case MetaSettingType.DateTime:
				DateTime.TryParse (value, out DateTime dt);
                val = dt;
				break;
			case MetaSettingType.Double:
				double.TryParse (value, out double d);
                val = d;
				break;
			case MetaSettingType.Decimal:
				decimal.TryParse (value, out decimal dec);
                val = dec;
				break;
			case MetaSettingType.Float:
				float.TryParse (value, out float fn);
                val = fn;
				break;
			case MetaSettingType.Int16:
				Int16.TryParse (value, out Int16 i6);
                val = i6;
				break;
			case MetaSettingType.Int32:
				Int32.TryParse (value, out Int32 i32);
                val = i32;
				break;
			case MetaSettingType.Int64:
				Int64.TryParse (value, out Int64 i64);
                val = i64;
				break;
			case MetaSettingType.UInt16:
				UInt16.TryParse (value, out UInt16 u16);
                val = u16;
				break;
			case MetaSettingType.UInt32:
				UInt32.TryParse (value, out UInt32 u32);
                val = u32;
				break;
			case MetaSettingType.UInt64:
				ulong.TryParse (value, out ulong u64);
                val = u64;
				break;
			case MetaSettingType.Bool:
				bool.TryParse (value, out bool ret);
                val = ret;
				break;
			}
			return val;
		}

		/// <summary>
		/// Parses with the default display format before storing, which also raises change
		/// notifications.
		/// </summary>
		public void SetValueFromString (string value)
		{
			SetValue (StringToValueType(value));
		}

		/// <summary>
		/// Tags not listed here leave the previous conversion type in place.
		/// </summary>
		private void SetValueTypeType ()
		{
			switch (ValueType) {
			case MetaSettingType.None:
				ValueTypeType = null;
				break;
			case MetaSettingType.String:
				ValueTypeType = typeof(string);
				break;
			case MetaSettingType.Timespan:
				ValueTypeType = typeof(TimeSpan);
				break;
			case MetaSettingType.DateTime:
				ValueTypeType = typeof(DateTime);
				break;
			case MetaSettingType.Double:
				ValueTypeType = typeof(Double);
				break;
			case MetaSettingType.Decimal:
				ValueTypeType = typeof(Decimal);
				break;
			case MetaSettingType.Float:
				ValueTypeType = typeof(Single);
				break;
			case MetaSettingType.Int16:
				ValueTypeType = typeof(Int16);
				break;
			case MetaSettingType.Int32:
				ValueTypeType = typeof(Int32);
				break;
			case MetaSettingType.Int64:
				ValueTypeType = typeof(Int64);
				break;
			case MetaSettingType.UInt16:
				ValueTypeType = typeof(UInt16);
				break;
			case MetaSettingType.UInt32:
				ValueTypeType = typeof(UInt32);
				break;
			case MetaSettingType.UInt64:
				ValueTypeType = typeof(UInt64);
				break;
			case MetaSettingType.Bool:
				ValueTypeType = typeof(bool);
				break;
			}
		}

		/// <summary>
		/// Needed after deserialization, because Parent and Tree are not serialized and the typed
		/// value exists only as ValueStr text.
		/// </summary>
		public void Init (MetaSettings tree)
		{
			Tree = tree;

			if (ValueType != MetaSettingType.None) {
				SetValueTypeType ();
				// A value that is already set is kept; only an empty node is filled from ValueStr.
				if (Value == null)
					if (ValueStr != null)
						SetValueFromString (ValueStr);
			}

			if (Children != null) {
				foreach (var child in Children) {
					child.Parent = this;
					child.Init (tree);
				}
			}
		}

		}
	}
