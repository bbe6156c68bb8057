/*
 * Base class for settings objects whose public properties marked with SerializableSetting are
 * converted to and from string dictionaries by reflection. The constructor applies each
 * attribute's default string. Serialize writes only values that differ from those of a fresh
 * instance. DeserializeInto parses the entries present and falls back to a fresh instance's value
 * when parsing fails. Fresh instances come from Activator, so each subclass needs a public
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using IxdaRex;

namespace Seldevel.Common
{
	public abstract class SerializableSettings
	{
		private static string dateTimeFormat;

		/// <summary>
		/// Runs for every instance, including the throwaway ones that Serialize and DeserializeInto
		/// create, so attribute defaults are parsed each time.
		/// </summary>
		public SerializableSettings(string settingsGroupName)
		{
			this.GroupName = settingsGroupName;

			//find all properties that has the SerializableSetting attribute set
			var type = this.GetType();

			var serializedProperties = from prop in type.GetProperties()
				where Attribute.IsDefined(prop, typeof (SerializableSetting))
				select prop;

			//set default value for each property with SerializableSetting attribute set
			//and if the property has a DefaultValue set
			foreach (var property in serializedProperties)
			{
				var attribute =
					(SerializableSetting) Attribute.GetCustomAttribute(property, typeof (SerializableSetting));

				var defaultValue = attribute.DefaultValue;

				// A null DefaultValue leaves the property at its type's default, and a default
				// string that fails to parse throws out of the constructor.
				if (defaultValue != null)
				{
					var defaultObject = settingStringToObject(defaultValue, property.PropertyType);
					property.SetValue(this, defaultObject);
				}
			}
		}

		/// <summary>
		/// Lookup is by exact runtime type; unlisted types such as string, bool and enums fall back
		/// to ToString. DateTime is stored in UTC with millisecond precision.
		/// </summary>
		private static Dictionary<Type, Func<object, string>> settingSerializers =
			new Dictionary<Type, Func<object, string>>
			{
				{typeof (int), (i => ((int) i).ToString(CultureInfo.InvariantCulture))},
				{typeof (long), (i => ((long) i).ToString(CultureInfo.InvariantCulture))},
				{typeof (float), (i => ((float) i).ToString(CultureInfo.InvariantCulture))},
				{typeof (double), (i => ((double) i).ToString(CultureInfo.InvariantCulture))},
				{typeof (byte), (i => ((byte) i).ToString(CultureInfo.InvariantCulture))},
				{typeof (TimeSpan), (i => ((TimeSpan) i).ToString("G", CultureInfo.InvariantCulture))},
				{
					typeof (DateTime),
					(i => ((DateTime) i).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture))
				},
				{typeof (List<string>), (i => string.Join(",", (List<string>) i))}
			};

		/// <summary>
		/// bool.Parse accepts the "True"/"False" that ToString writes. For List&lt;string&gt;,
		/// "a,b" reads back as two items. An empty list writes "", which reads back as one empty
		/// item, and items containing commas split apart.
		/// </summary>
		private static Dictionary<Type, Func<string, object>> settingDeserializers =
			new Dictionary<Type, Func<string, object>>
			{
				{typeof (string), (i => i)},
				{typeof (int), (i => int.Parse(i, CultureInfo.InvariantCulture))},
				{typeof (long), (i => long.Parse(i, CultureInfo.InvariantCulture))},
				{typeof (float), (i => float.Parse(i, CultureInfo.InvariantCulture))},
				{typeof (double), (i => double.Parse(i, CultureInfo.InvariantCulture))},
				{typeof (byte), (i => byte.Parse(i, CultureInfo.InvariantCulture))},
				{typeof (bool), (i => bool.Parse(i))},
				{typeof (TimeSpan), (i => TimeSpan.ParseExact(i, "G", CultureInfo.InvariantCulture))},
				{
					typeof (DateTime),
					(i =>
						ConnectionConverter.IncreaseConfig(DateTime.ParseExact(i, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
						DateTimeKind.Utc))
				},
				{typeof (List<string>), (i => new List<string>(i.Split(',')))}
			};

		private static string settingObjectToString(object obj)
		{
			// null becomes an empty string, so in Serialize a null property and an empty string
			// compare equal.
			if (obj == null) return string.Empty;

			var type = obj.GetType();
			if (settingSerializers.ContainsKey(type)) return settingSerializers[type](obj);

			return obj.ToString();
		}

		/// <summary>
		/// Enum.Parse accepts a name or a number and is case-sensitive here. The final fallback
		/// needs a constructor taking one string, otherwise Activator throws.
		/// </summary>
		private static object settingStringToObject(string settingString, Type type)
		{
			// Special case for enum as we don't know their types and they're not explicitly listed
			if (type.IsEnum) return Enum.Parse(type, settingString);

			// Use settingDeserializers to convert single value types to their autual object type
			if (settingDeserializers.ContainsKey(type)) return settingDeserializers[type](settingString);

			// Try a forced conversion using the Object constructor
			return System.Activator.CreateInstance(type, new object[] {settingString});
		}

		public static T GetDefault<T>()
		{
			// if we have set default values for a property with DefaultValue then
			// we have to call the constructor
			var defaultSettings = (T) System.Activator.CreateInstance(typeof (T));

			return defaultSettings;
		}

		public string GroupName {
					[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "value")]

					get;
					private set;
				}

		public T Clone<T>()
		{
			var type = GetType();

			// Only an exact type match passes; a base or derived T throws.
			if (typeof(T) != type) throw new Exception("SerializableSettings: Setting is not of the same type.");

			var tInstance = System.Activator.CreateInstance<T>();

			var serializedProperties = from prop in type.GetProperties()
				where Attribute.IsDefined(prop, typeof(SerializableSetting))
				select prop;

			foreach (var property in serializedProperties)
			{
				// Values are assigned, not copied, so reference-typed settings such as
				// List<string> are shared between the original and the clone.
				property.SetValue(tInstance, property.GetValue(this));
			}

			return tInstance;
		}

				[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public Dictionary<string, string> Serialize()
		{
			var type = this.GetType();

			// This fresh instance holds constructor defaults. The two string forms are compared,
			// so a current 5 against a default 5 omits the entry, and the dictionary holds only
			// changed settings.
			var defaults = System.Activator.CreateInstance(type);		

			var serializedProperties = from prop in type.GetProperties()
				where Attribute.IsDefined(prop, typeof(SerializableSetting))
				select prop;

			var dict = new Dictionary<string, string>();

			foreach (var prop in serializedProperties)
			{
				var propName = prop.Name;
				var propObject = settingObjectToString(prop.GetValue(this));
				var defObject = settingObjectToString(prop.GetValue(defaults));
				
				if (propObject != defObject)
				{
					dict.Add(propName, propObject);
				}
			}

			return dict;
		}

		public static SerializableSettings DeserializeInto(object instance, Dictionary<string, string> dict, out XmlFileContext [] parsingExceptions)
		{
			var type = instance.GetType();

			var serializedProperties = from prop in type.GetProperties()
				where Attribute.IsDefined(prop, typeof(SerializableSetting))
				select prop;

			var exceptions = new List<XmlFileContext>();

			var defInstance = System.Activator.CreateInstance(type);

			foreach (var prop in serializedProperties)
			{
				// Properties with no entry in dict keep whatever the instance already holds.
				if (dict.ContainsKey(prop.Name))
				{
					var settingString = string.Empty;
					try
					{
						settingString = dict[prop.Name];
						var settingObject = settingStringToObject(settingString, prop.PropertyType);
						prop.SetValue(instance, settingObject);
					}
					catch (Exception)
					{
						// The default comes from round-tripping the fresh instance's value through
						// its string form; if that parse also fails, the exception escapes.
						var defaultValue = settingObjectToString(prop.GetValue(defInstance));
						var settingObject = settingStringToObject(defaultValue, prop.PropertyType);
						prop.SetValue(instance, settingObject);
					}
				}
			}

			parsingExceptions = exceptions.ToArray();
			// The instance must derive from SerializableSettings, or this cast throws.
			return (SerializableSettings)instance;
		}

		public static T Deserialize<T>(Dictionary<string, string> dict, out XmlFileContext [] parsingExceptions)
		{
			T setting = System.Activator.CreateInstance<T>();
			return (T)(object)DeserializeInto(setting, dict, out parsingExceptions);
		}
	}
}
