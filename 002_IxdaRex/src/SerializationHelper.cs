using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxdaRex
{
	/// <summary>
	/// One "key=value" line per setting. The value is written as a JSON string, so a null value and
	/// the line break that StoreHelper puts into a licence key both read back as written.
	/// </summary>
	public static class SerializationHelper
	{
		public static string FormatPair(string key, string value)
		{
			return key + "=" + JsonConvert.SerializeObject(value);
		}

		/// <summary>
		/// Reads the lines FormatPair wrote; a line without '=' is skipped, and a later key wins.
		/// </summary>
		public static Dictionary<string, string> Deserialize(this string text)
		{
			var values = new Dictionary<string, string>();
			foreach (var line in text.Split('\n'))
			{
				var index = line.IndexOf('=');
				if (index > 0)
					values[line.Substring(0, index)] = JsonConvert.DeserializeObject<string>(line.Substring(index + 1));
			}
			return values;
		}
	}
}
