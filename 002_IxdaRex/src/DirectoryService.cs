/*
 * A Json.NET converter that stores a bool collection as one joined string and reads it back into a
 * BitArray.
 */
using System;
using System.Collections;
using System.Linq;

using Newtonsoft.Json;

namespace IxdaRex
{
	public sealed class DirectoryService : JsonConverter
	{
		public override bool CanConvert (Type objectType)
		{
			return DeviceList.ReplaceRegistry (objectType, Type.GetTypeFromHandle (SymbolTable.ReplaceRegistry ()));
		}

		public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
		{
			var ba = ContextOptions.ReplaceRegistry (value);

			// bool.ToString gives "True" or "False", so bits true,false become the strings "True"
			// and "False" before joining.
			var t = ba.Cast<bool> ().Select (x => x.ToString ()).ToArray ();
			var s = string.Join (ContextTree.ReplaceRegistry (1091), t);

			writer.WriteValue (s);
		}

		public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var value = Store.ReplaceRegistry ((object)reader.Value);

			// Reading splits on ',' and bool.Parse throws FormatException on any piece other than
			// a true/false word. The join separator written above must therefore match this for a
			// round trip.
			var vs = value.Split (',');
			var ba = new BitArray (vs.Select (bool.Parse).ToArray ());

			return ba;
		}
	}
}
