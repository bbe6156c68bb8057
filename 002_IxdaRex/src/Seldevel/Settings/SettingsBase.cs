/*
 * Gives settings classes defaults and JSON handling driven by reflection over SettingAttribute.
 * The constructor writes each marked property's default, choosing one for the running OS over a
 * general one. Serialize walks the marked properties and writes only values that differ from their
 * defaults, recursing into lists and nested objects. Deserialize lets Json.NET build the object,
 * so the constructor defaults fill any omitted keys, and then calls Initialize.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// The base class for settings.  Settings implement this class and decorate the properties with the SettingAttribute attribute.
    /// </summary>
    public abstract partial class SettingsBase
    {
        /// <summary>
        /// Constructor for SettingsBase.  Sets all base values.
        /// </summary>
        public SettingsBase()
        {
            // Runs in the base constructor, so defaults are set before any derived constructor
            // body; the runtime type is used so the concrete class's properties are found.
            var type = this.GetType();
            var props = type.GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(SettingAttribute)));
            foreach (var prop in props)
            {
                var defaultValue = GetPropertyDefault(prop);
                if (defaultValue != null)
                {
                    // ChangeType adapts attribute constants to the property type, so an int 5 for
                    // a double property becomes 5.0; a null default is assigned as is.
                    if (defaultValue.GetType() != prop.PropertyType)
                    {
                        defaultValue = System.Convert.ChangeType(defaultValue, prop.PropertyType);
                    }
                }
                prop.SetValue(this, defaultValue);
            }
        }

        /// <summary>
        /// Gets the property default ( resolves by environment )
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        private object GetPropertyDefault(PropertyInfo property)
        {
            // A general default is kept while the search goes on, and a default for the current OS
            // ends it: with attributes (1, NotSpecified) and (2, current OS) the result is 2, and
            // with neither kind present it is null.
            object defaultValue = null;
            object[] attributes = property.GetCustomAttributes(typeof(SettingAttribute), false);
            foreach (var settingAttribute in attributes.Select(attr => (SettingAttribute)attr))
            {
                if (settingAttribute.Platform == Common.ProductOS.NotSpecified)
                {
                    defaultValue = settingAttribute.DefaultValue;
                    continue;
                }
                else if (settingAttribute.Platform == Common.ProductStamp.GetOperatingSystem())
                {
                    defaultValue = settingAttribute.DefaultValue;
                    break;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Updates the property default.
        /// </summary>
        /// <param name="propName">Name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        protected void UpdatePropDefault( string propName, object defaultValue )
        {
            PropertyInfo prop = this.GetType().GetProperty(propName);
            SettingAttribute setting = (SettingAttribute)Attribute.GetCustomAttribute(prop, typeof(SettingAttribute));
            setting.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Occurs when the base values have been loaded.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual void OnSerializing()
        {
        }

        public virtual void OnSerialized()
        {
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Produces indented JSON holding only the non-default values.
            var jobj = this.SerializeAsJObject();
            return JsonConvert.SerializeObject(jobj, Newtonsoft.Json.Formatting.Indented);
        }

        public JObject SerializeAsJObject()
        {
            JObject retVal = new JObject();
            LoadJObject(this.GetType(), this, retVal);
            return retVal;
        }

        private bool IsPrimitive(Type type)
        {
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type.IsEnum;
        }

        /// <summary>
        /// Lists are the values that can be walked item by item.
        /// </summary>
        private bool IsList(Type type, object value)
        {
            return value is IList;
        }

        private void LoadJObject(Type type, object value, JObject parent)
        {
            if(value != null)
            {
                // The runtime type is used so properties of derived classes are written; the
                // passed type counts only when value is null.
                type = value.GetType();
            }
            // The hooks let a settings object adjust its values just before and just after it is
            // written.
            if(value is SettingsBase)
            {
                ((SettingsBase)value).OnSerializing();
            }
            foreach (var prop in type.GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(SettingAttribute))))
            {
                object defaultValue = GetPropertyDefault(prop);
                object value2 = prop.GetValue(value);
                // Values equal to their default are left out, so the JSON holds only changes; a
                // null that matches a null default is skipped too.
                if (Equals(defaultValue, value2))
                {
                    continue;
                }
                // Whether a value is primitive is judged by the declared property type; strings,
                // decimals, DateTime, TimeSpan and enums count as primitive.
                if (IsPrimitive(prop.PropertyType))
                {
                    parent.Add(prop.Name, new JValue(value2));
                }
                else if (IsList(prop.PropertyType, value2))
                {
                    // Each list item becomes a JObject built by this same walk, so an item's
                    // properties also need SettingAttribute to be written.
                    JArray array = new JArray();
                    IEnumerable vals = value2 as IEnumerable;
                    var enm = vals.GetEnumerator();
                    while (enm.MoveNext())
                    {
                        JObject curObj = new JObject();
                        LoadJObject(enm.Current.GetType(), enm.Current, curObj);
                        array.Add(curObj);
                    }
                    parent.Add(prop.Name, array);
                }
                else if (value2 is JToken)
                {
                    // JToken values are placed into the output as they are.
                    parent.Add(prop.Name, (JToken)value2);
                }
                else if (value2 is SettingsBase)
                {
                    // Nested settings objects are converted whole by Json.NET rather than by this
                    // walk, so the default skipping does not apply inside them.
                    JObject curProp = JObject.FromObject(value2);
                    parent.Add(prop.Name, curProp);
                }
                else
                {
                    // Any other object is walked the same way into its own JObject.
                    JObject curProp = new JObject();
                    LoadJObject(prop.PropertyType, value2, curProp);
                    parent.Add(prop.Name, curProp);
                }
            }
            if(value is SettingsBase)
            {
                ((SettingsBase)value).OnSerialized();
            }
        }

        /// <summary>
        /// Copies the values on this object from another instance.
        /// </summary>
        /// <param name="copyFrom">The source settings to copy from.</param>
        public virtual void CopyFrom(SettingsBase copyFrom)
        {
            // The types must match exactly; a derived or base instance throws.
            if (copyFrom.GetType() != this.GetType())
            {
                throw new Exception("copyFrom must be of the same type.");
            }
            var props = ((this.GetType().GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(SettingAttribute)))));
            foreach (var prop in props)
            {
                SettingAttribute attr = (SettingAttribute)prop.GetCustomAttributes(typeof(SettingAttribute), false).FirstOrDefault();
                // Only the first SettingAttribute decides, and properties marked CanCopy false
                // keep their current value; references are assigned, not cloned, so both objects
                // share mutable values.
                if (attr.CanCopy)
                {
                    prop.SetValue(this, prop.GetValue(copyFrom));
                }
            }
        }

        /// <summary>
        /// Deserializes the specified JSON into the specified settings type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">The json.</param>
        /// <returns></returns>
        public static T Deserialize<T>(string json) where T : SettingsBase
        {
            // Json.NET builds the object, running the constructor defaults, then fills the keys
            // present, and Initialize runs on the result.
            T retVal = JsonConvert.DeserializeObject<T>(json);
            retVal.Initialize();
            return retVal;
        }

        public static T Deserialize<T>(JObject json) where T : SettingsBase
        {
            T retVal = json.ToObject<T>();
            retVal.Initialize();
            return retVal;
        }

        public static object Deserialize( JObject json, Type type)
        {
            // The cast throws InvalidCastException when the type is not a settings class.
            object retVal = json.ToObject(type);
            ((SettingsBase)retVal).Initialize();
            return retVal;
        }

        public static object Deserialize(string json, Type type)
        {
            object retVal = JsonConvert.DeserializeObject(json, type);
            ((SettingsBase)retVal).Initialize();
            return retVal;
        }

        /// <summary>
        /// Deserializes the JSON into a specific object instance
        /// </summary>
        /// <param name="json"></param>
        /// <param name="intoObject"></param>
        public static void DeserializeInto(string json, object intoObject)
        {
            // Fills an existing instance without calling Initialize, unlike the Deserialize
            // overloads.
            JsonConvert.PopulateObject(json, intoObject);
        }
    }
}
