/*
 * Casts an object to Newtonsoft's JProperty, so any other JToken kind throws InvalidCastException.
 */
namespace IxdaRex
{
	internal sealed class EditorTree
	{
		internal static Newtonsoft.Json.Linq.JProperty OrderAssistant(object value)
		{
			return (Newtonsoft.Json.Linq.JProperty)value;
		}
	}
}
