/*
 * Attribute marking a property for settings serialization, with an optional default value string.
 */
using System;

namespace Seldevel.Common
{
	public class SerializableSetting : Attribute
	{
		public string DefaultValue;

		public SerializableSetting(string defaultValue)
		{
			this.DefaultValue = defaultValue;
		}

		public SerializableSetting()
		{
		}
	}
}
