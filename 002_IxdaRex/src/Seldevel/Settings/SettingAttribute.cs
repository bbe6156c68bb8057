using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Seldevel.Settings
{
    /// <summary>
    /// Attribute for adding a default value for a setting or property on a settings class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SettingAttribute : Attribute
    {
        /// <summary>
        /// The default value of the setting.
        /// </summary>
        public object DefaultValue;

        /// <summary>
        /// Specifies the platform for a specific default value.
        /// </summary>
        public Common.ProductOS Platform;

        /// <summary>
        /// Set to true if this setting can be copied between profiles.
        /// </summary>
        public bool CanCopy = true;

        /// <summary>
        /// Constructor helper for adding a default value.
        /// </summary>
        /// <param name="defaultValue">The default value of the setting.</param>
        /// <param name="platform"></param>
        /// <param name="canCopy"></param>
        public SettingAttribute(object defaultValue, Common.ProductOS platform = Common.ProductOS.NotSpecified,
            bool canCopy = true)
        {
            // A default with platform NotSpecified applies on every OS unless an attribute for the
            // current OS overrides it.
            this.DefaultValue = defaultValue;
            this.Platform = platform;
            this.CanCopy = canCopy;
        }

        /// <summary>
        /// Constructor taking a serialized default value. For IList types, items are comma-separated.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="defaultValue"></param>
        public SettingAttribute(Type type, string defaultValue)
        {
            // Each branch parses the string into the runtime type the setting needs, so the
            // default compares equal to loaded values; TimeSpan and DateTime use the invariant "c"
            // format so parsing does not depend on the machine culture.
            if(type == typeof(TimeSpan))
            {
                DefaultValue = TimeSpan.ParseExact(defaultValue, "c", CultureInfo.InvariantCulture);
            }
            else if(type == typeof(DateTime))
            {
                DefaultValue = DateTime.ParseExact(defaultValue, "c", CultureInfo.InvariantCulture);
            }
            else if(type == typeof(IList))
            {
                // IList defaults become a List of strings split on commas, so "a,b" yields two
                // items; an empty string yields one empty item, not an empty list.
                this.DefaultValue = new List<string>(defaultValue.Split(','));
            }
            else
            {
                // Any other type keeps the raw string; the SettingsBase constructor converts it to
                // the property type later.
                this.DefaultValue = defaultValue;
            }
        }

        /// <summary>
        /// Basic constructor.
        /// </summary>
        public SettingAttribute()
        {
        }
    }
}
