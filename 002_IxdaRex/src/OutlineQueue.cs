/*
 * Json.NET converter between a BitArray and a single JSON string. Writing renders each bit as
 * bool.ToString text and joins the parts with a separator taken from BuilderResolver. Reading
 * splits the string on commas and parses each part with bool.Parse. The selector delegates for
 * both directions are created on first use and then cached in static fields.
 */
namespace IxdaRex
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	/// <summary>
	/// Serialize/deserialize a <see cref="BitArray" /> into a comma-seperated list of booleans.
	/// </summary>
	/// <example>
	///     <code>JsonConvert.SerializeObject(bits, new OutlineQueue());</code>
	/// </example>
	public sealed class OutlineQueue : JsonConverter
	{
		private static Func<bool, string> toStringSelector;
		private static Func<string, bool> parseSelector;
		public OutlineQueue()
		{
		}
		public override bool CanConvert(Type objectType)
		{
			return global::IxdaRex.ActivityOptions.IncreaseConfig(objectType, Type.GetTypeFromHandle(global::IxdaRex.XmlFileType.IncreaseConfig()));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			BitArray bitArray = ReferenceTable.IncreaseConfig(value);
			string separator = BuilderResolver.IncreaseConfig(2661);
			System.Collections.Generic.IEnumerable<bool> values = bitArray.Cast<bool>();
			if(OutlineQueue.toStringSelector == null)
			{
				OutlineQueue.toStringSelector = new Func<bool, string>(OutlineQueue.BoolToString);
			}
			// Bits 1, 0, 1 give "True", "False" and "True" joined by the separator, in index order
			// starting at 0.
			string text = string.Join(separator, values.Select(OutlineQueue.toStringSelector).ToArray<string>());
			writer.WriteValue(text);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string text = BitmapDesigner.IncreaseConfig((object)reader.Value);
			char[] separators = global::IxdaRex.DockingPaneInfo.IncreaseConfig(1);
			separators[0] = ',';
			// An empty string splits into one empty part, on which bool.Parse throws
			// FormatException.
			string[] parts = text.Split(separators);
			if(OutlineQueue.parseSelector == null)
			{
				OutlineQueue.parseSelector = new Func<string, bool>(bool.Parse);
			}
			// Part order is kept, so the first part becomes bit index 0.
			BitArray bitArray = new BitArray(parts.Select(OutlineQueue.parseSelector).ToArray<bool>());
			return bitArray;
		}

		private static string BoolToString(bool value)
		{
			return value.ToString();
		}
	}
}
